using System;
using System.Collections.Generic;
using System.Linq;
using Peldera.SourceResolver.Constants;

namespace Peldera.SourceResolver.Pip
{
    public sealed class PipResolveOptionsAnalyzer : IResolveOptionsAnalyzer
    {
        public static readonly string RootConfigProjectPath = ".";
        public static readonly string ProjectPathConfigWildCard = "*";
        public static readonly char ProjectPathConfigSeparator = '/';

        public DependencyResolutionConfiguration GenerateResolveOptions(IReadOnlyCollection<string> relativeFilePaths, string baseDirectory, ScanArguments clientScanArguments)
        {
            var dependencyResolutionConfiguration = new DependencyResolutionConfiguration();

            var versions = PipResolveOptions.DefaultVersionsByPriority;

            foreach (var filePath in relativeFilePaths.Where(p => PipDependencyResolver.PipRequirementsScanPattern.IsMatchingAnyPattern(p)))
            {
                var parentDir = GetParentDirectoryNameInConfig(filePath);

                IEnumerable<PythonVersion> preferredVersions =
                    clientScanArguments.ProjectRelativePathsToPythonVersionsMapping.TryGetValue(parentDir, out var configuredVersion)
                    || FindWildCardConfig(parentDir, clientScanArguments.ProjectRelativePathsToPythonVersionsMapping, out configuredVersion)
                       ? new[] { configuredVersion }
                       : versions;

                dependencyResolutionConfiguration.FileResolveConfigurations.Add(
                    filePath,
                    new ResolvingConfiguration()
                    {
                        ResolveOptions = new PipResolveOptions()
                        {
                            VersionsByPriority = preferredVersions
                        }
                    });
            }
            return dependencyResolutionConfiguration;
        }

        private static bool FindWildCardConfig(string configProjectPath, IReadOnlyDictionary<string, PythonVersion> projectRelativePathsToPythonVersionsMapping, out PythonVersion configuredValue)
        {
            // A placeholder for the out parameter; callers only read it when true is returned.
            configuredValue = (PythonVersion)(-1);

            // Terminates because each parent step returns a strictly shorter path or ".".
            while (configProjectPath != RootConfigProjectPath)
            {
                if (projectRelativePathsToPythonVersionsMapping.TryGetValue(configProjectPath + ProjectPathConfigSeparator + ProjectPathConfigWildCard, out var value))
                {
                    configuredValue = value;
                    return true;
                }
                configProjectPath = GetParentDirectoryNameInConfig(configProjectPath);
            }
            // The root wildcard is checked last, so any deeper wildcard wins over it.
            if (configProjectPath == RootConfigProjectPath && projectRelativePathsToPythonVersionsMapping.TryGetValue(ProjectPathConfigWildCard, out var rootValue))
            {
                configuredValue = rootValue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the text before the last '/', or "." when there is none or it is empty:
        /// "a/b/c.txt" gives "a/b", "c.txt" and "/c.txt" give ".". Backslashes are not treated as
        /// separators.
        /// </summary>
        private static string GetParentDirectoryNameInConfig(string path)
        {
            var lastSeparatorIndex = path.LastIndexOf(ProjectPathConfigSeparator);
            var parentDir = lastSeparatorIndex < 0 ? string.Empty : path.Substring(0, lastSeparatorIndex);
            if (string.IsNullOrEmpty(parentDir))
            {
                parentDir = RootConfigProjectPath;
            }

            return parentDir;
        }
    }
}
