/*
 * Checks for Gradle, then runs its dependencies task on runtimeClasspath for the whole build or
 * for one module. The printed rows are walked in one pass, dropping project rows with everything
 * under them. A FAILED row either throws or is skipped, which sets a flag.
 */
using System.Collections.Generic;
using System.IO;
using Peldera.CommandLineExecution.Abstractions;
using Peldera.SourceResolver.Exceptions;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// Runs Gradle's dependencies report of the runtime classpath and reads its rows, leaving out
    /// project rows with the rows under them, and FAILED rows when failed packages are ignored.
    /// </summary>
    public sealed class GradleService : IGradleService
    {
        private readonly ICommandLineService _commandLineService;

        public GradleService(ICommandLineService commandLineService)
        {
            _commandLineService = commandLineService;
        }

        /// <summary>
        /// With the wrapper only Java is needed, since gradlew fetches Gradle itself. Otherwise
        /// gradle must be on the path.
        /// </summary>
        public bool IsInstalled(bool useWrapper) => useWrapper
            ? _commandLineService.Succeeds("java", "-version")
            : _commandLineService.Succeeds("gradle", "--version");

        public (IEnumerable<GradleTextTreeRow> rows, bool hasSkippedFailedPackages) ResolveDependencies(string directory, bool ignoreFailedPackages, bool useWrapper)
            => Resolve(directory, "dependencies", ignoreFailedPackages, useWrapper);

        /// <summary>
        /// The :module:dependencies form runs the task for that subproject only.
        /// </summary>
        public (IEnumerable<GradleTextTreeRow> rows, bool hasSkippedFailedPackages) ResolveModuleDependencies(string directory, string module, bool ignoreFailedPackages, bool useWrapper)
            => Resolve(directory, $":{module}:dependencies", ignoreFailedPackages, useWrapper);

        private (IEnumerable<GradleTextTreeRow> rows, bool hasSkippedFailedPackages) Resolve(string directory, string task, bool ignoreFailedPackages, bool useWrapper)
        {
            // The wrapper is run by its full path in the project; plain gradle is looked up on the
            // path.
            var executable = useWrapper ? Path.Combine(directory, "gradlew") : "gradle";
            var output = _commandLineService.RunOrThrow(DependencyResolverStatus.Failure, executable,
                new[] { "-q", "--console=plain", "--no-daemon", task, "--configuration", "runtimeClasspath" }, directory).StandardOutput;

            var rows = new List<GradleTextTreeRow>();
            var hasSkippedFailedPackages = false;
            // Holds the depth of the last project row while inside its subtree, otherwise null.
            // Comparing an int with a null int? gives false, so nothing is skipped then.
            int? projectDepth = null;
            foreach (var line in output.Split('\n'))
            {
                var row = GradleTextTreeRow.Parse(line);
                // Rows deeper than the last project row belong to that module, resolved on its own.
                if (row == null || row.Depth > projectDepth)
                {
                    continue;
                }

                // A row at or above the project depth leaves the subtree, and a project row starts
                // a new one. Example: a project at depth 0 sets 0, a package at depth 1 is
                // skipped, and the next depth-0 package resets to null.
                projectDepth = row.IsProject ? row.Depth : null;
                if (row.IsFailed)
                {
                    // When failed packages are not ignored, the first FAILED row aborts the whole
                    // resolution.
                    if (!ignoreFailedPackages)
                    {
                        throw new PackageManagerException($"Gradle could not resolve {row.Name}:{row.Version} in {directory}", DependencyResolverStatus.Failure);
                    }

                    hasSkippedFailedPackages = true;
                }
                else if (!row.IsProject)
                {
                    rows.Add(row);
                }
            }

            return (rows, hasSkippedFailedPackages);
        }
    }
}
