/*
 * Builds the per-file resolution plan for a scan and maps files to resolvers. Configuration
 * analyzers run first, and their results are merged into one configuration. Files they do not
 * cover then get the first registered resolver whose file pattern matches their file name. Merging
 * mutates and returns its first argument: entries already there win, a missing resolver is filled
 * in, and that argument's ignore list is honoured. The same registered configurations also supply
 * the combined file pattern a scan needs.
 */
using Peldera.Logging.Logger;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Model.Internal;
using MoreLinq.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Peldera.SourceResolver
{
    public sealed class DependencyResolutionManager : IDependencyResolutionManager
    {
        private static readonly IExtendedLogger Logger = LogManager.GetCurrentClassLogger();
        private readonly IReadOnlyCollection<IResolveOptionsAnalyzer> _resolverConfigAnalyzers;
        private readonly IEnumerable<IDependencyResolutionConfiguration> _dependencyResolutionConfigurations;

        public DependencyResolutionManager(IEnumerable<IResolveOptionsAnalyzer> resolverConfigAnalyzers,
                                           IEnumerable<IDependencyResolutionConfiguration> dependencyResolutionConfigurations)
        {
            // Both sequences are copied once, so later calls reuse the same instances in the same
            // order.
            _resolverConfigAnalyzers = resolverConfigAnalyzers.ToList();
            _dependencyResolutionConfigurations = dependencyResolutionConfigurations.ToList();
        }

        public DependencyResolutionConfiguration GenerateDependencyResolutionConfiguration(IReadOnlyCollection<string> relativeFilePaths, string baseDirectory, ScanArguments clientScanArguments)
        {
            DependencyResolutionConfiguration resolveOptionsConfig = GetResolvingOptions(relativeFilePaths, baseDirectory, clientScanArguments);
            DependencyResolutionConfiguration defaultResolveOptionsConfiguration = GetDefaultDependencyResolvers(relativeFilePaths);

            // Analyzer results are the merge target, so their entries override the defaults, and
            // their ignore list blocks defaults for those files.
            return MergeDependencyResolutionConfiguration(resolveOptionsConfig, defaultResolveOptionsConfiguration);
        }

        public ScanFilePattern GetAllResolverRequiredFilesPattern()
        {
            var resolverRequiredFiles = new ScanFilePattern();
            // Patterns are appended from every registered configuration, not only from those that
            // are resolvers.
            _dependencyResolutionConfigurations.ForEach(e => resolverRequiredFiles.AppendPatterns(e.SupportedFilePatterns));

            return resolverRequiredFiles;
        }

        public IDependencyResolver GetResolverForFile(string relativeFilePath)
        {
            // Matching uses only the file name, and the first match in registration order wins;
            // the result is null when nothing matches.
            return _dependencyResolutionConfigurations
                    .OfType<IDependencyResolver>()
                    .FirstOrDefault(e => e.SupportedFilePatterns.IsMatchingAnyPattern(Path.GetFileName(relativeFilePath)));
        }

        private DependencyResolutionConfiguration GetDefaultDependencyResolvers(IReadOnlyCollection<string> relativeFilePaths)
        {
            var configuration = new DependencyResolutionConfiguration();
            foreach (string filePath in relativeFilePaths)
            {
                var dependencyResolver = GetResolverForFile(filePath);
                if (dependencyResolver != null)
                {
                    // The configuration is new, so this branch is reached only when a path occurs
                    // twice in the input, and it keeps any options already set.
                    if (configuration.FileResolveConfigurations.TryGetValue(filePath, out ResolvingConfiguration currentResolvingOption))
                    {
                        currentResolvingOption.DependencyResolver = dependencyResolver;
                        currentResolvingOption.ResolveOptions ??= new ResolveOptions(dependencyResolver.DependencyType);
                    }
                    else
                    {
                        configuration.FileResolveConfigurations.Add(filePath, new ResolvingConfiguration { DependencyResolver = dependencyResolver, ResolveOptions = new ResolveOptions(dependencyResolver.DependencyType) });
                    }
                }
            }

            return configuration;
        }

        private DependencyResolutionConfiguration GetResolvingOptions(IReadOnlyCollection<string> relativeFilePaths, string baseDirectory, ScanArguments scanArguments)
        {
            var dependencyResolutionConfiguration = new DependencyResolutionConfiguration();
            foreach (IResolveOptionsAnalyzer resolverConfigAnalyzer in _resolverConfigAnalyzers)
            {
                try
                {
                    // Analyzers are merged in order, so for the same path an entry from an earlier
                    // analyzer is kept over a later one; an analyzer that throws is logged and its
                    // result dropped.
                    DependencyResolutionConfiguration configAnalyzerResult = resolverConfigAnalyzer.GenerateResolveOptions(relativeFilePaths, baseDirectory, scanArguments);
                    dependencyResolutionConfiguration = MergeDependencyResolutionConfiguration(dependencyResolutionConfiguration, configAnalyzerResult);
                }
                catch (Exception ex)
                {
                    Logger.Warning($"Could not analyze resolve options with analyzer: {resolverConfigAnalyzer.GetType()}", ex);
                }
            }

            return dependencyResolutionConfiguration;
        }

        private DependencyResolutionConfiguration MergeDependencyResolutionConfiguration(DependencyResolutionConfiguration resolutionConfiguration, DependencyResolutionConfiguration defaultConfiguration)
        {
            foreach (KeyValuePair<string, ResolvingConfiguration> currentConfiguration in defaultConfiguration.FileResolveConfigurations)
            {
                if (!resolutionConfiguration.FileResolveConfigurations.ContainsKey(currentConfiguration.Key))
                {
                    if (!resolutionConfiguration.IgnoreFiles.Contains(currentConfiguration.Key))
                    {
                        // A default entry is added only when the target has no entry for that path
                        // and does not ignore it.
                        resolutionConfiguration.FileResolveConfigurations.Add(currentConfiguration.Key, currentConfiguration.Value);
                    }
                    continue;
                }

                ResolvingConfiguration currentResolutionConfiguration = resolutionConfiguration.FileResolveConfigurations[currentConfiguration.Key];

                // For a path present in both, the target keeps its options and gains the default
                // resolver only if it had none.
                currentResolutionConfiguration.DependencyResolver ??= currentConfiguration.Value.DependencyResolver;
            }

            foreach (string ignoredFile in defaultConfiguration.IgnoreFiles)
            {
                // A path the target configures is never ignored because of the other
                // configuration.
                if (resolutionConfiguration.FileResolveConfigurations.ContainsKey(ignoredFile))
                {
                    continue;
                }

                // This check keeps the ignore list free of duplicates.
                if (!resolutionConfiguration.IgnoreFiles.Contains(ignoredFile))
                {
                    resolutionConfiguration.IgnoreFiles.Add(ignoredFile);
                }
            }

            return resolutionConfiguration;
        }
    }
}
