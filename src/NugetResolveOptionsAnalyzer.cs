/*
 * Gives each nuget manifest among the scanned relative paths a NugetResolveOptions that points at
 * the configuration file governing it. Configuration files found inside the scanned tree are
 * applied first, and TryAdd lets the first claim on a manifest stick. After that, if the provider
 * reports a configuration file for the base directory, it fills in only the manifests that are
 * still unassigned. A manifest covered by neither gets no entry in the returned configuration.
 */
namespace Peldera.SourceResolver
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Peldera.Infra;

    public sealed class NugetResolveOptionsAnalyzer : IResolveOptionsAnalyzer
    {
        private readonly IConfigurationFileProvider _configurationFileProvider;

        public NugetResolveOptionsAnalyzer(IConfigurationFileProvider configurationFileProvider)
        {
            this._configurationFileProvider = configurationFileProvider;
        }

        public DependencyResolutionConfiguration GenerateResolveOptions(
            IReadOnlyCollection<string> relativeFilePaths,
            string baseDirectory,
            ScanArguments clientScanArguments)
        {
            var resolveConfiguration = new DependencyResolutionConfiguration();
            // A null result means the provider found no configuration file for the base directory,
            // which skips the fallback pass below.
            var configurationFile = this._configurationFileProvider.GetConfigurationFilePath(
                baseDirectory,
                Constants.Nuget.ConfigurationFileName);

            // A nuget.config inside the scanned tree applies to every manifest in the config file's
            // directory or under it. Deeper configs come first, so a manifest claimed by two
            // config files keeps the nearest one.
            foreach (var filePath in relativeFilePaths.Where(e => Path.GetFileName(e).Equals(Constants.Nuget.ConfigurationFileName)).OrderByDescending(e => e.Length))
            {
                // Path length stands in for depth. For example, "src/a/nuget.config" (18
                // characters) is handled before "nuget.config" (12 characters), so a manifest
                // under src/a keeps the src/a config.
                var nugetFileDirectory = Path.GetDirectoryName(filePath);
                // A config at the root, with an empty directory, claims every manifest.
                var manifestsInDirectory = GetManifests(relativeFilePaths).Where(e => e.IsInDirectory(nugetFileDirectory));

                // The options store the absolute config path, built by joining the base directory
                // with the relative path.
                var nugetFullPath = Path.Combine(baseDirectory, filePath);

                foreach (var manifestFile in manifestsInDirectory)
                {
                    // TryAdd leaves an existing entry alone, so a shallower config handled later
                    // cannot replace a deeper one.
                    resolveConfiguration.FileResolveConfigurations.TryAdd(manifestFile, new ResolvingConfiguration { ResolveOptions = new NugetResolveOptions(Maybe<string>.Set(nugetFullPath)) });
                }
            }

            if (configurationFile != null)
            {
                foreach (var filePath in GetManifests(relativeFilePaths))
                {
                    // Only manifests without an in-tree config receive the provider's file.
                    if (!resolveConfiguration.FileResolveConfigurations.TryGetValue(filePath, out var _))
                    {
                        resolveConfiguration.FileResolveConfigurations.Add(filePath, new ResolvingConfiguration { ResolveOptions = new NugetResolveOptions(Maybe<string>.Set(configurationFile)) });
                    }
                }
            }

            return resolveConfiguration;
        }

        private static IEnumerable<string> GetManifests(IReadOnlyCollection<string> relativeFilePaths)
        {
            // The manifest filter is evaluated again on each call, once per config file and once
            // more for the fallback.
            return relativeFilePaths.Where(e => Constants.Nuget.ManifestFilePattern.IsMatchingAnyPattern(e));
        }
    }
}
