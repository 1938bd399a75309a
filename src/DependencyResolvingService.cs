/*
 * Turns each manifest configuration that arrives on an input port into a dependency resolution
 * result, which it sends to an output port. It does this by choosing a resolver registered for the
 * configuration's dependency type. Init subscribes HandleInputPayload, which runs
 * TryResolvingDependenciesForSingleConfig on every payload and forwards whatever that yields.
 * Ignored configurations get an IgnoredConfiguration result without any resolver call, Maven
 * configurations yield nothing here, and every other configuration is resolved inside a nested
 * scope named after its manifest path. A missing resolver becomes a status result, while
 * exceptions thrown by a resolver are logged and propagate.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Peldera.Infra;
using Peldera.SourceResolver.Model.Internal;
using Peldera.SourceResolver.Pipeline.Common;
using Peldera.SourceResolver.Pipeline.Common.Diagnostics;

namespace Peldera.SourceResolver
{
    public sealed class DependencyResolvingService<TContext> :
        IPipelineStep<ManifestResolvingConfiguration, TContext> where TContext : IScanContext
    {
        private static readonly Peldera.Logging.Abstractions.Interfaces.IExtendedLogger Logger = Peldera.Logging.Logger.LogManager.GetCurrentClassLogger();
        private readonly IOutputPort<DependencyResolutionResult, TContext> _outputPort;
        /// <summary>
        /// Resolvers keyed by dependency type; each list keeps the order in which the imports were
        /// supplied, so the first pattern match in that order wins during lookup.
        /// </summary>
        private readonly IDictionary<DependencyType, IList<Lazy<IDependencyResolver>>> _dependencyResolverImports;

        public DependencyResolvingService(IOutputPort<DependencyResolutionResult, TContext> outputPort, IEnumerable<Lazy<IDependencyResolver, DependencyResolverMetadata>> dependencyResolverImports)
        {
            _outputPort = outputPort;

            // Groups the imports by their metadata's DependencyType and drops the metadata, so a
            // type with no import has no key at all and lookup for it returns null later.
            _dependencyResolverImports = dependencyResolverImports.GroupBy(lazy => lazy.Metadata.DependencyType)
                .ToDictionary(group => group.Key, group => (IList<Lazy<IDependencyResolver>>)group.Cast<Lazy<IDependencyResolver>>().ToImmutableList());
        }

        /// <summary>
        /// Nothing is resolved until this subscription exists, since HandleInputPayload is only
        /// reached through it.
        /// </summary>
        public Task Init(IInputPort<ManifestResolvingConfiguration, TContext> inputPort)
        {
            return inputPort.SubscribeAsync(HandleInputPayload);
        }

        private Task HandleInputPayload(IContextualPayload<ManifestResolvingConfiguration, TContext> payload)
        {
            var outputPayload = payload.Process(TryResolvingDependenciesForSingleConfig);

            return _outputPort.SendAsync(outputPayload);
        }

        /// <summary>
        /// Returns the value that Process turns into the output payload: a ready result for ignored
        /// configs, OptionalValue Ignored for Maven, otherwise the resolver's result.
        /// </summary>
        private OptionalValue<DependencyResolutionResult> TryResolvingDependenciesForSingleConfig(ManifestResolvingConfiguration config, TContext context)
        {
            if (config.IsIgnored)
            {
                return OptionalValue.AsOptional(new DependencyResolutionResult(null)
                {
                    DependencyResolverStatus = DependencyResolverStatus.IgnoredConfiguration,
                    PackageManagerFile = config.ManifestFileRelativePath
                });
            }

            // Maven manifests are skipped before any resolver lookup, so no Maven resolver import
            // is consulted by this step.
            if (config.ResolveOptions.DependencyType == DependencyType.Maven)
            {
                return OptionalValue<DependencyResolutionResult>.Ignored;
            }

            // The nested scope is disposed when the using block exits, including when
            // ResolveDependenciesForFile throws.
            using (var internalScope = context.CreateNewNestedScope($"ResolveDependenciesForFile[{config.ManifestFileRelativePath}]"))
            {
                return OptionalValue.AsOptional(ResolveDependenciesForFile(config, context.ProjectPath, internalScope));
            }
        }

        /// <summary>
        /// Maps a dependency type that has no matching resolver to the status reported for it;
        /// types not listed, such as Maven, fall back to UnknownErrorResolvingDependencies.
        /// </summary>
        private DependencyResolverStatus AbsentResolverTypeToStatus(DependencyType type)
        {
            switch (type)
            {
                case DependencyType.Npm:
                    return DependencyResolverStatus.NpmManagerNotInstalled;
                case DependencyType.Pip:
                    return DependencyResolverStatus.PipManagerNotInstalled;
                case DependencyType.Yarn:
                    return DependencyResolverStatus.YarnManagerNotInstalled;
                case DependencyType.Nuget:
                    return DependencyResolverStatus.NugetManagerNotInstalled;
                case DependencyType.Composer:
                    return DependencyResolverStatus.ComposerManagerNotInstalled;
                case DependencyType.Gradle:
                    return DependencyResolverStatus.GradleNotInstalled;
                case DependencyType.Conan:
                    return DependencyResolverStatus.CondaManagerNotInstalled;
                case DependencyType.Dotnet:
                    return DependencyResolverStatus.DotnetManagerNotInstalled;
                default:
                    return DependencyResolverStatus.UnknownErrorResolvingDependencies;
            }
        }

        /// <summary>
        /// Returns null either when no resolver is registered for the type or when none of that
        /// type's resolvers has a file pattern matching the manifest path; both cases become a
        /// status via AbsentResolverTypeToStatus.
        /// </summary>
        private IDependencyResolver GetMatchingDependencyResolver(ManifestResolvingConfiguration config)
        {
            if (!_dependencyResolverImports.TryGetValue(config.ResolveOptions.DependencyType, out var matchingDependencyResolvers))
            {
                return null;
            }

            return matchingDependencyResolvers.FirstOrDefault(dr => dr.Value.SupportedFilePatterns.IsMatchingAnyPattern(config.ManifestFileRelativePath))?.Value;
        }

        private DependencyResolutionResult ResolveDependenciesForFile(ManifestResolvingConfiguration config, string baseDirectory, IScanMetadataCollectionScope internalScope)
        {
            // These checks run outside the try block, so a null config or a missing base directory
            // throws without the error log below.
            Ensure.NotNull(nameof(config), config);
            Ensure.NotNullOrWhitespace(nameof(baseDirectory), baseDirectory);
            Ensure.DirectoryExists(baseDirectory);

            try
            {
                var dependencyResolver = GetMatchingDependencyResolver(config);

                if (dependencyResolver == null)
                {
                    return new DependencyResolutionResult(null)
                    {
                        DependencyResolverStatus = AbsentResolverTypeToStatus(config.ResolveOptions.DependencyType),
                        PackageManagerFile = config.ManifestFileRelativePath
                    };
                }

                var resolvingResult = dependencyResolver.ResolveDependencies(baseDirectory, config.ManifestFileRelativePath, config.ResolveOptions, internalScope);

                // A successful status with zero dependencies is logged as an error, but the result
                // is still returned unchanged.
                if (resolvingResult.DependencyResolverStatus == DependencyResolverStatus.CommandExecutionSucceeded ||
                    resolvingResult.DependencyResolverStatus == DependencyResolverStatus.CommandExecutionSucceededWithWarnings)
                {
                    if (resolvingResult.Dependencies.Count == 0)
                    {
                        Logger.Error($"Resolving a manifest file produced 0 dependencies [path={config.ManifestFileRelativePath}]", data: resolvingResult);
                    }
                }

                Logger.Info($"Resolved {resolvingResult.Dependencies.Count} dependencies for file {config.ManifestFileRelativePath}. [Status={resolvingResult.DependencyResolverStatus}]");

                return resolvingResult;
            }
            catch (Exception e)
            {
                Logger.Error($"{nameof(ResolveDependenciesForFile)} Failed for {nameof(IDependencyResolver.ResolveDependencies)} on {config.ManifestFileRelativePath}", e);
                // Rethrows after logging, so the failure reaches the pipeline through
                // HandleInputPayload instead of becoming a status result.
                throw;
            }
        }
    }
}
