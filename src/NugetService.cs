/*
 * Restores a .NET project with the dotnet CLI, then reads the project.assets.json the restore
 * writes under the project's obj folder. That file becomes a ProjectLockFile keyed by target
 * framework and then by package name. When the restore fails, the method throws, unless partial
 * results are on and the assets file exists; in that case it logs a warning and reads the file
 * anyway. The restore's exit code is recorded in the scan scope's diagnostics whether or not the
 * restore succeeded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Peldera.Infra;
using Peldera.CommandLineExecution.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Logger;
using Peldera.SourceResolver.Exceptions;
using Peldera.SourceResolver.UserManagement;
using Peldera.SourceResolver.Pipeline.Common.Diagnostics;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// Runs `dotnet restore` on a project and reads the targets of the project.assets.json it writes.
    /// </summary>
    public sealed class NugetService : INugetService
    {
        private static readonly IExtendedLogger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Passed to every restore so the CLI prints no first-run banner and sends no telemetry.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> Environment = new Dictionary<string, string>
        {
            ["DOTNET_NOLOGO"] = "1",
            ["DOTNET_CLI_TELEMETRY_OPTOUT"] = "1"
        };

        private readonly ICommandLineService _commandLineService;
        private readonly bool _usePartialResults;

        public NugetService(ICommandLineService commandLineService, IUserContext userContext, bool usePartialResults)
        {
            _commandLineService = commandLineService;
            _usePartialResults = usePartialResults;
        }

        public bool IsInstalled() => _commandLineService.Succeeds("dotnet", "--version");

        /// <summary>
        /// A failed restore (e.g. NU1101) still writes the assets file, with the unresolved
        /// frameworks empty: with partial results that file is returned, otherwise it throws.
        /// </summary>
        public Maybe<ProjectLockFile> ResolveDependencies(string csprojPath, IScanMetadataCollectionScope scope, string configFilePath)
        {
            // -tl:off turns off the terminal logger, so the captured standard output used in the
            // failure message is plain text.
            var arguments = new List<string> { "restore", csprojPath, "-tl:off" };
            if (configFilePath != null)
            {
                arguments.AddRange(new[] { "--configfile", configFilePath });
            }

            var projectDirectory = Path.GetDirectoryName(csprojPath);
            var assetsPath = Path.Combine(projectDirectory, "obj", "project.assets.json");
            var result = _commandLineService.Run("dotnet", arguments, projectDirectory, Environment);
            scope.AddDiagnosticNumericValue("restoreExitCode", result.ExitCode);
            if (!result.Succeeded)
            {
                var message = $"dotnet restore of {csprojPath} exited with {result.ExitCode}: {result.StandardOutput.Trim()}";
                // Throws when partial results are off, or when the restore failed before writing
                // an assets file, since then there is nothing to read.
                if (!_usePartialResults || !File.Exists(assetsPath))
                {
                    throw new PackageManagerException(message, DependencyResolverStatus.Failure);
                }

                Logger.Warning($"{message}; using the partial restore");
            }

            // Each key under targets is a framework, and each of its entries is keyed as
            // name/version. For example, Newtonsoft.Json/13.0.3 gives the key Newtonsoft.Json with
            // Version 13.0.3. The entry's type string is matched to NugetDependencyType ignoring
            // case.
            var targets = (JObject)JObject.Parse(File.ReadAllText(assetsPath))["targets"];
            return Maybe<ProjectLockFile>.Set(new ProjectLockFile
            {
                TargetFrameWorks = targets.Properties().ToDictionary(
                    framework => framework.Name,
                    framework => ((JObject)framework.Value).Properties().ToDictionary(
                        entry => entry.Name.Split('/')[0],
                        entry => new ProjectLockFileDependency
                        {
                            Type = Enum.Parse<NugetDependencyType>((string)entry.Value["type"], true),
                            Version = entry.Name.Split('/')[1],
                            Dependencies = entry.Value["dependencies"]?.ToObject<Dictionary<string, string>>()
                        }))
            });
        }
    }
}
