/*
 * Picks the manifest to resolve and runs Maven's dependency:tree in batch mode. It strips terminal
 * color codes and parses the [INFO] tree lines into rows for the shared text tree resolver. The
 * result is flagged when any line starts with [WARNING].
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Peldera.CommandLineExecution.Abstractions;
using Peldera.SourceResolver.Pipeline.Common;

namespace Peldera.SourceResolver.DependencyManagerServices.Maven
{
    /// <summary>
    /// Resolves a pom.xml with mvn dependency:tree.
    /// </summary>
    public static class MavenResolution
    {
        /// <summary>
        /// Matches ANSI sequences such as ESC[1;32m, which would otherwise break the row pattern's
        /// ^\[INFO\] anchor.
        /// </summary>
        private static readonly Regex AnsiEscape = new Regex(@"\x1B\[[0-9;]*[A-Za-z]");

        /// <summary>
        /// The relative path ('/' separated) of the shallowest pom.xml under the project, the
        /// first in ordinal order among equally shallow ones.
        /// </summary>
        public static string GetMavenManifestFile(IScanContext context)
        {
            // AttributesToSkip = 0 also searches hidden and system entries, which the default
            // skips.
            var options = new EnumerationOptions { RecurseSubdirectories = true, MatchCasing = MatchCasing.CaseInsensitive, AttributesToSkip = 0 };
            // Depth is counted by '/' after backslashes are normalized, so pom.xml (0) beats
            // a/pom.xml (1). First throws when no manifest exists.
            return Directory.EnumerateFiles(context.ProjectPath, Constants.Maven.ManifestFileName, options)
                .Select(path => Path.GetRelativePath(context.ProjectPath, path).Replace('\\', '/'))
                .OrderBy(path => path.Count(c => c == '/'))
                .ThenBy(path => path, StringComparer.Ordinal)
                .First();
        }

        /// <summary>
        /// Runs mvn dependency:tree on the options' manifest; a failing run throws a
        /// PackageManagerException.
        /// </summary>
        public static MavenDependencyServiceResolutionResult ResolveDependencies(ICommandLineService commandLineService, string baseDirectory, string manifestFileRelativePath, IMavenResolveOptions options)
        {
            // -B runs Maven without interactive prompts. The manifest path is passed as given,
            // relative to baseDirectory as the working directory.
            var arguments = new List<string> { "-B", "-f", options.ManifestFile };
            if (options.ConfigFileFullPath != null)
            {
                arguments.AddRange(new[] { "-s", options.ConfigFileFullPath });
            }

            arguments.Add("dependency:tree");
            var output = commandLineService.RunOrThrow(DependencyResolverStatus.UnknownErrorResolvingDependencies, "mvn", arguments, baseDirectory).StandardOutput;
            // Splitting on '\n' can leave a trailing '\r'. The row pattern ignores it, because \S+
            // stops before it.
            var lines = AnsiEscape.Replace(output, string.Empty).Split('\n');
            var rows = lines.Select(MavenTextTreeRow.Parse).Where(row => row != null);
            return new MavenDependencyServiceResolutionResult(
                manifestFileRelativePath,
                TextTreeDependencyResolver<MavenTextTreeRow>.ResolveTreeDependencies(rows),
                lines.Any(line => line.StartsWith("[WARNING]", StringComparison.Ordinal)));
        }
    }
}
