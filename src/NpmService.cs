using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Peldera.CommandLineExecution.Abstractions;
using Peldera.SourceResolver.Exceptions;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// Runs the npm commands through an npm executable: "npm" from the path unless another one is given.
    /// </summary>
    public sealed class NpmService : INpmService
    {
        private readonly ICommandLineService _commandLineService;
        private readonly string _npmExecutable;

        public NpmService(ICommandLineService commandLineService, string npmExecutable = "npm")
        {
            _commandLineService = commandLineService;
            _npmExecutable = npmExecutable;
        }

        public bool IsInstalled() => _commandLineService.Succeeds(_npmExecutable, "--version");

        public bool GetPackageLockConfigValue(string directory)
            => _commandLineService.Run(_npmExecutable, new[] { "config", "get", "package-lock" }, directory).StandardOutput.Trim() != "false";

        public void RunInstallCommand(string directory, bool ignoreScripts, string configFilePath)
            => Install(directory, configFilePath, ignoreScripts ? "--ignore-scripts" : null);

        public void GeneratePackageLockFile(string directory, string configFilePath)
            => Install(directory, configFilePath, "--package-lock-only");

        /// <summary>
        /// npm ls exits 1 when the tree has problems (missing, invalid) but still prints it, so the
        /// exit code is not checked; only output without a tree root is a failure.
        /// The tree is read from the lock where there is one, else from the installed node_modules.
        /// </summary>
        public PackageLockFile GenerateDependencyTree(string directory, bool ignoreDevDependencies)
        {
            var arguments = new List<string> { "ls", "--all", "--json", "--long" };
            if (File.Exists(Path.Combine(directory, Constants.Npm.LockFileName)) || File.Exists(Path.Combine(directory, "npm-shrinkwrap.json")))
            {
                arguments.Add("--package-lock-only");
            }

            if (ignoreDevDependencies)
            {
                arguments.Add("--omit=dev");
            }

            var result = _commandLineService.Run(_npmExecutable, arguments, directory);
            var tree = JsonConvert.DeserializeObject<PackageLockFile>(result.StandardOutput);
            if (tree?.Name == null)
            {
                throw new PackageManagerException($"{_npmExecutable} ls printed no dependency tree in {directory}: {result.StandardError.Trim()}", DependencyResolverStatus.Failure);
            }

            return tree;
        }

        private void Install(string directory, string configFilePath, string flag)
        {
            var arguments = new List<string> { "install" };
            if (flag != null)
            {
                arguments.Add(flag);
            }

            if (configFilePath != null)
            {
                arguments.AddRange(new[] { "--userconfig", configFilePath });
            }

            _commandLineService.RunOrThrow(DependencyResolverStatus.Failure, _npmExecutable, arguments, directory);
        }
    }
}
