/*
 * Resolves PHP Composer dependencies for the folder that holds a matched composer.json or
 * composer.lock. The injected service supplies three views of that folder: a dependency tree, a
 * list of all installed packages with versions, and a list of production packages. The tree is
 * walked depth first. Each package takes its version from the full list and is marked as a dev
 * dependency when the production list lacks it. The flattened packages are keyed by name and
 * version, so each appears once with its child links, and failures become a status on the result.
 */
using Peldera.Infra;
using Peldera.Logging.Logger;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Exceptions;
using Peldera.SourceResolver.Model.Internal;
using Peldera.SourceResolver.Pipeline.Common.Diagnostics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Peldera.SourceResolver
{
    public sealed class ComposerDependencyResolver : IDependencyResolver, IDependencyResolutionConfiguration
    {
        private static readonly IExtendedLogger Logger = LogManager.GetCurrentClassLogger();
        private readonly IComposerService _composerService;
        private const string ComposerJsonFileName = "composer.json";
        private const string ComposerLockFileName = "composer.lock";

        public ComposerDependencyResolver(IComposerService composerService)
        {
            _composerService = composerService;
        }

        public DependencyResolutionResult ResolveDependencies(string baseDirectory,
                                                              string relativeFilePath,
                                                              ResolveOptions resolveOptions,
                                                              IScanMetadataCollectionScope scope)
        {
            using (scope.StartNewScope(nameof(ComposerDependencyResolver)))
            {
                Ensure.NotNullOrWhitespace(nameof(baseDirectory), baseDirectory);
                Ensure.NotNullOrWhitespace(nameof(relativeFilePath), relativeFilePath);
                var resolveFileFullPath = Path.Combine(baseDirectory, relativeFilePath);

                // Starting as ComposerNotInstalled means the early return below needs no extra
                // status change.
                var result = new DependencyResolutionResult { PackageManagerFile = relativeFilePath, DependencyResolverStatus = DependencyResolverStatus.ComposerNotInstalled };
                if (!_composerService.IsInstalled())
                {
                    Logger.Error("Composer package manager is not installed");
                    return result;
                }

                try
                {
                    // The whole walk finishes before AddRange runs, so an exception midway leaves
                    // the result with no dependencies.
                    result.Dependencies.AddRange(ResolveFileDependencies(resolveFileFullPath));
                    result.DependencyResolverStatus = DependencyResolverStatus.Success;
                }
                catch (PackageManagerException exception)
                {
                    exception.Log(Logger);
                    result.DependencyResolverStatus = exception.Status;
                }
                catch (Exception ex)
                {
                    Logger.Error("ComposerDependencyResolver failed.", ex);
                    result.DependencyResolverStatus = DependencyResolverStatus.Error;
                }

                return result;
            }
        }

        /// <summary>
        /// Both file names go into one pattern string, so either file selects this resolver.
        /// </summary>
        public ScanFilePattern SupportedFilePatterns => new ScanFilePattern($"{ComposerJsonFileName}, {ComposerLockFileName}");

        public DependencyType DependencyType => DependencyType.Composer;

        private IReadOnlyCollection<ResolvedDependency> ResolveFileDependencies(string composerJsonFileFullPath)
        {
            // Composer commands run in the folder holding the matched file, whichever of the two
            // files it is.
            return ResolveDependenciesRecursively(Path.GetDirectoryName(composerJsonFileFullPath));
        }

        private IReadOnlyCollection<ResolvedDependency> ResolveDependenciesRecursively(string projectDirectory)
        {
            // Keying by name and version merges repeated occurrences of the same package from
            // different branches of the tree.
            var resolvedDependencies = new Dictionary<ResolvedDependencyId, ResolvedDependency>();

            ComposerTreeResult dependencyTree = _composerService.GenerateDependencyTree(projectDirectory);
            ComposerListResult allList = _composerService.GenerateAllDependencyList(projectDirectory);
            ComposerListResult productionList = _composerService.GenerateProductionDependencyList(projectDirectory);

            // All three service calls have already run, and only the top-level nodes of the tree
            // are passed in as direct.
            foreach (ComposerDependency dependency in dependencyTree.Dependencies)
            {
                ExtractDependenciesRecursive(dependency, resolvedDependencies, allList, productionList, true);
            }

            return resolvedDependencies.Values.ToList();
        }

        private static void ExtractDependenciesRecursive(ComposerDependency dependency,
                                                         Dictionary<ResolvedDependencyId, ResolvedDependency> extractedDependencies,
                                                         ComposerListResult composerAllList,
                                                         ComposerListResult composerProdList,
                                                         bool isDirect)
        {
            // A tree package with no entry in the full list makes First throw
            // InvalidOperationException, which the general catch in ResolveDependencies turns into
            // Error.
            ComposerDependency composerAllListDependency = composerAllList.Dependencies.First(e => e.Name == dependency.Name);
            // A package is dev when the production list has no entry of that name; for example, a
            // package present only in the full list yields isDevDependency true.
            bool isDevDependency = composerProdList.Dependencies.FirstOrDefault(e => e.Name == dependency.Name) == null;
            ResolvedDependency resolvedDependency = ResolvedDependencyCreator.CreateComposer(dependency.Name, composerAllListDependency.Version, isDirect, isDevDependency);
            foreach (ComposerDependency childDependency in dependency.Dependencies)
            {
                // Children absent from the full list are neither linked nor walked, since no
                // version is known for them.
                ComposerDependency composerAllListChildDependency = composerAllList.Dependencies.FirstOrDefault(e => e.Name == childDependency.Name);
                if (composerAllListChildDependency != null)
                {
                    resolvedDependency.AddChild(new ResolvedDependencyId(childDependency.Name, composerAllListChildDependency.Version));
                    // Children are stored before their parent, because the parent is added only
                    // after this loop.
                    ExtractDependenciesRecursive(childDependency, extractedDependencies, composerAllList, composerProdList, false);
                }
            }

            // An entry that is already stored is kept when this occurrence has no children, so a
            // bare repeat cannot replace a copy that holds child links or the direct flag. An
            // occurrence with children overwrites it, keeping the stored direct flag.
            if (extractedDependencies.ContainsKey(resolvedDependency.Id) && dependency.Dependencies.None())
            {
                return;
            }

            // Example: package P is stored first as direct with no children, then seen again as a
            // child with its own children; the second copy replaces the first, but IsDirect stays
            // true through this OR.
            resolvedDependency.IsDirect |= extractedDependencies.TryGetValue(resolvedDependency.Id, out ResolvedDependency storedDependency) && storedDependency.IsDirect;
            extractedDependencies[resolvedDependency.Id] = resolvedDependency;
        }
    }
}
