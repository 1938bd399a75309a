/*
 * Resolves npm projects to a flat list of resolved dependencies, one entry per name and version.
 * ResolveDependencies runs TryResolveDependencies with the primary npm service. When that ends in
 * SourceResolverFailed and the constructor built a fallback service, it runs again with the
 * fallback and reports its success as PartialSuccess. TryResolveDependencies filters the file and
 * checks prerequisites. It then makes sure a lock file exists, through Lerna bootstrap, npm
 * install or lock generation, and walks the tree the npm service produces.
 * ExtractDependenciesRecursive and MergeExtractedChildren share one dictionary per resolution,
 * which merges repeated nodes across the tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using Peldera.CommandLineExecution.Utilities;
using Peldera.Infra;
using Peldera.Logging;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Exceptions;
using Peldera.SourceResolver.Model.Internal;
using Peldera.SourceResolver.Pipeline.Common.Diagnostics;

namespace Peldera.SourceResolver
{
    [UsedImplicitly]
    public sealed class NpmDependencyResolver : IDependencyResolver, IDependencyResolutionConfiguration
    {
        private readonly INpmService _npmService;
        private readonly ILernaService _lernaService;
        /// <summary>
        /// None when no fallback path was found; otherwise a service that the factory builds from a
        /// script or binary path, used only by ResolveDependencies for a second attempt.
        /// </summary>
        private readonly Maybe<INpmService> _npmPartialResultsFallbackService;

        private const string NpmForkPartialResultsFallBackPath = "/bin/cx-npm-cli";

        private static readonly IExtendedLogger Logger = Peldera.Logging.Logger.LogManager.GetCurrentClassLogger();

        private const string YarnLockFileName = "yarn.lock";

        private readonly IScanArguments _scanArguments;

        public NpmDependencyResolver(
            INpmService npmService,
            IScanArguments scanArguments,
            ILernaService lernaService,
            NpmPartialResultFallbackService.Factory fallbackServiceFactory)
        {
            _scanArguments = scanArguments;
            _lernaService = lernaService;

            // The fork binary is null on Windows or when the file is absent at construction time,
            // so the file check runs once per resolver instead of once per manifest.
            string npmBinaryForCxFork =
                Peldera.CommandLineExecution.Utilities.OperatingSystem.IsWindows() || !File.Exists(NpmForkPartialResultsFallBackPath)
                    ? null
                    : NpmForkPartialResultsFallBackPath;

            // A non-blank NpmPartialResultsFallbackScriptPath takes precedence; otherwise the fork
            // binary is used if it was found; with neither, no fallback exists and
            // ResolveDependencies never retries.
            _npmPartialResultsFallbackService = scanArguments.NpmPartialResultsFallbackScriptPath.IsNullOrWhitespace()
                ? npmBinaryForCxFork.IsNullOrWhitespace()
                    ? Maybe<INpmService>.None
                    : Maybe<INpmService>.Set(fallbackServiceFactory(npmBinaryForCxFork))
                : Maybe<INpmService>.Set(fallbackServiceFactory(scanArguments.NpmPartialResultsFallbackScriptPath));
            _npmService = npmService;
        }

        /// <summary>
        /// One pattern string holding the manifest name and the npm lock file name, joined by a
        /// comma and a space.
        /// </summary>
        public ScanFilePattern SupportedFilePatterns
            => new ScanFilePattern(Constants.Npm.ManifestFileName + ", " + Constants.Npm.LockFileName);

        public DependencyType DependencyType => DependencyType.Npm;

        /// <summary>
        /// A first attempt that ends in any status other than SourceResolverFailed is returned as
        /// is, even when a fallback exists. Example: the primary attempt hits an unexpected
        /// exception and the fallback succeeds, so the caller gets the fallback's dependencies with
        /// PartialSuccess; if the fallback fails as well, its own status is returned.
        /// </summary>
        public DependencyResolutionResult ResolveDependencies(
            string baseDirectory,
            string relativeFilePath,
            ResolveOptions resolveOptions,
            IScanMetadataCollectionScope scope)
        {
            // Both attempts run inside this named child scope, which is disposed when the method
            // returns.
            using (scope.StartNewScope("NpmDependencyResolver"))
            {
                var result = TryResolveDependencies(
                    _npmService,
                    baseDirectory,
                    relativeFilePath,
                    resolveOptions);

                if (_npmPartialResultsFallbackService.HasValue &&
                    result.DependencyResolverStatus == DependencyResolverStatus.SourceResolverFailed)
                {
                    Logger.Warning(
                        $"Could not resolve {relativeFilePath} in standard way, working with fallback logic");

                    result = TryResolveDependencies(
                        _npmPartialResultsFallbackService.Value,
                        baseDirectory,
                        relativeFilePath,
                        resolveOptions
                    );

                    // Only Success is downgraded, so callers can tell fallback output from a full
                    // result; failure statuses from the fallback pass through unchanged.
                    result.DependencyResolverStatus =
                        result.DependencyResolverStatus == DependencyResolverStatus.Success
                            ? DependencyResolverStatus.PartialSuccess
                            : result.DependencyResolverStatus;
                }

                return result;
            }
        }

        /// <summary>
        /// Apart from the Ensure argument checks, errors end up as a status on the returned result
        /// rather than as exceptions. The options must be NpmResolveOptions.
        /// </summary>
        private DependencyResolutionResult TryResolveDependencies(
            INpmService service,
            string baseDirectory,
            string relativeFilePath,
            ResolveOptions resolveOptions)
        {
            Ensure.NotNullOrWhitespace(nameof(baseDirectory), baseDirectory);
            Ensure.NotNullOrWhitespace(nameof(relativeFilePath), relativeFilePath);
            Ensure.That($"{nameof(resolveOptions)} is not {nameof(NpmResolveOptions)}", resolveOptions is NpmResolveOptions);

            var absoluteFilePath = Path.Combine(baseDirectory, relativeFilePath);

            var npmResolveOptions = resolveOptions as NpmResolveOptions;

            // PrerequisiteFailureNpm is the status left in place when npm is not installed; every
            // other exit path overwrites it.
            var resolutionResult = new DependencyResolutionResult(null)
            {
                PackageManagerFile = relativeFilePath,
                DependencyResolverStatus = DependencyResolverStatus.PrerequisiteFailureNpm
            };

            // Manifests that ShouldResolveFile rejects end as ScanIgnoredFile before any
            // installation check.
            if (!ShouldResolveFile(absoluteFilePath))
            {
                resolutionResult.DependencyResolverStatus = DependencyResolverStatus.ScanIgnoredFile;
                return resolutionResult;
            }

            if (!_npmService.IsInstalled())
            {
                Logger.Error("Npm package manager is not installed");
                return resolutionResult;
            }

            try
            {
                // Lerna mode uses the Lerna service and the hoist flag rather than the passed
                // service; the install flag and config path play no part in this branch.
                if (npmResolveOptions?.UseLerna == true)
                {
                    if (!_lernaService.IsInstalled())
                    {
                        resolutionResult.DependencyResolverStatus = DependencyResolverStatus.PrerequisiteFailureLerna;
                        return resolutionResult;
                    }

                    resolutionResult.Dependencies.AddRange(
                        ResolveFileDependencies(
                            absoluteFilePath,
                            npmResolveOptions.LernaHoist,
                            _lernaService)
                        .EmptyIfNull());
                }
                else
                {
                    // The passed service, primary or fallback, prepares the lock file;
                    // InstallDependencies chooses a full install over lock-only generation.
                    var dependencies = ResolveFileDependencies(
                        absoluteFilePath,
                        npmResolveOptions?.InstallDependencies ?? false,
                        service,
                        npmResolveOptions?.ConfigFileFullPath);

                    resolutionResult.Dependencies.AddRange(dependencies.EmptyIfNull());
                }

                // Reached only when lock preparation and tree extraction both return without
                // throwing.
                resolutionResult.DependencyResolverStatus = DependencyResolverStatus.Success;
            }
            catch (PackageManagerException e)
            {
                e.Log(Logger);
                resolutionResult.DependencyResolverStatus = e.Status;
            }
            catch (Exception exception)
            {
                Logger.Error("NpmDependencyResolver failed.", exception);
                resolutionResult.DependencyResolverStatus = DependencyResolverStatus.SourceResolverFailed;
            }

            return resolutionResult;
        }

        /// <summary>
        /// Accepts a file only if its name equals the npm manifest name, ignoring case, and either
        /// an npm lock file sits beside it or no yarn.lock does. Example: a folder holding the
        /// manifest and yarn.lock alone is skipped; add an npm lock file and the manifest is
        /// resolved again.
        /// </summary>
        private static bool ShouldResolveFile(string fullFilePath)
        {
            var isPackageJson = Path.GetFileName(fullFilePath).EqualsIgnoreCase(Constants.Npm.ManifestFileName)
                && (FileFolderUtils.DoesFileExistInSameFolder(fullFilePath, Constants.Npm.LockFileName)
                || !FileFolderUtils.DoesFileExistInSameFolder(fullFilePath, YarnLockFileName));

            if (!isPackageJson)
            {
                Logger.Debug($"NpmService skipped {fullFilePath}");
            }

            return isPackageJson;
        }

        /// <summary>
        /// Lerna variant: bootstraps the project, with or without hoisting, only when no npm lock
        /// file sits beside the manifest, then reads the tree from the manifest's folder.
        /// </summary>
        private IReadOnlyCollection<ResolvedDependency> ResolveFileDependencies(
            string packageJsonFileFullPath,
            bool useHoistFlag,
            ILernaService lernaService)
        {
            var projectDirectory = Path.GetDirectoryName(packageJsonFileFullPath);

            if (!FileFolderUtils.DoesFileExistInSameFolder(packageJsonFileFullPath, Constants.Npm.LockFileName))
            {
                lernaService.RunBootstrapCommand(projectDirectory, useHoistFlag);
            }

            return ResolveDependenciesRecursively(projectDirectory);
        }

        /// <summary>
        /// npm variant: when the folder has no npm lock file, it runs either a full install or
        /// lock-only generation, both with the optional config file; an existing lock file is used
        /// as it is.
        /// </summary>
        private IReadOnlyCollection<ResolvedDependency> ResolveFileDependencies(
            string packageJsonFileFullPath,
            bool installDependencies,
            INpmService npmService,
            string configFilePath = null)
        {
            var projectDirectory = Path.GetDirectoryName(packageJsonFileFullPath);

            if (!FileFolderUtils.DoesFileExistInSameFolder(packageJsonFileFullPath, Constants.Npm.LockFileName))
            {
                if (installDependencies)
                {
                    npmService.RunInstallCommand(projectDirectory, false, configFilePath);
                }
                else
                {
                    npmService.GeneratePackageLockFile(projectDirectory, configFilePath);
                }
            }

            return ResolveDependenciesRecursively(projectDirectory);
        }

        /// <summary>
        /// Builds the tree through the injected npm service, honouring the scan's
        /// IgnoreDevDependencies flag, and skips top-level entries marked Missing. Each remaining
        /// top-level entry is extracted as direct. The dictionary keyed by ResolvedDependencyId
        /// collapses repeated name and version pairs, so the returned list has one entry per pair.
        /// A null dependency map yields an empty list.
        /// </summary>
        private IReadOnlyCollection<ResolvedDependency> ResolveDependenciesRecursively(string projectDirectory)
        {
            var result = new Dictionary<ResolvedDependencyId, ResolvedDependency>();

            foreach (var (dependencyName, npmProjectDependency) in
                _npmService.GenerateDependencyTree(projectDirectory, _scanArguments.IgnoreDevDependencies)
                    .Dependencies.EmptyIfNull()
                    .Where(e => !e.Value.Missing)
                      )
            {
                ExtractDependenciesRecursive(npmProjectDependency, dependencyName, result, true);
            }

            return result.Values.ToList();
        }

        /// <summary>
        /// Depth-first: children are extracted before their parent is stored, so descendants enter
        /// the dictionary first. A node without a version is dropped together with its whole
        /// subtree.
        /// </summary>
        private static void ExtractDependenciesRecursive(
            PackageLockDependency dependency,
            string dependencyName,
            IDictionary<ResolvedDependencyId, ResolvedDependency> extractedDependencies,
            bool isDirect)
        {
            if (dependency.Version.IsNullOrWhitespace())
            {
                Logger.Debug(
                    $"Dependency without version encountered while parsing dependencies. [name={dependencyName}]",
                    dependency);
                return;
            }

            var resolvedDependency = ResolvedDependencyCreator.CreateNpm(
                dependencyName,
                dependency.Version,
                isDirect,
                dependency.Dev,
                dependency.Resolved
                );

            foreach (var (childName, childProjectDependency) in dependency.Dependencies.EmptyIfNull())
            {
                // A versionless child is neither linked to the parent nor visited.
                if (childProjectDependency.Version.IsNullOrWhitespace())
                {
                    Logger.Debug(
                        $"Dependency without version encountered while parsing dependencies. [name={childName}]",
                        childProjectDependency);
                    continue;
                }

                resolvedDependency.AddChild(new ResolvedDependencyId(childName, childProjectDependency.Version));

                ExtractDependenciesRecursive(
                    childProjectDependency,
                    childName,
                    extractedDependencies,
                    false);
            }

            // The entry stored first keeps its flags, including the direct flag; later occurrences
            // only add children. Example: if b@2 is first reached as a child of a, it is stored as
            // indirect. A later top-level b@2 with no children returns here, and one with children
            // only merges them, so b stays indirect.
            if (extractedDependencies.ContainsKey(resolvedDependency.Id) && dependency.Dependencies.None())
            {
                // Avoid overriding discovered dependency object
                return;
            }

            if (extractedDependencies.ContainsKey(resolvedDependency.Id))
            {
                MergeExtractedChildren(extractedDependencies[resolvedDependency.Id], resolvedDependency);
            }
            else
            {
                extractedDependencies[resolvedDependency.Id] = resolvedDependency;
            }
        }

        /// <summary>
        /// Appends to the stored node each child of the new node that Equals none of its existing
        /// children, so children already present are not duplicated; every candidate is compared
        /// against every existing child.
        /// </summary>
        private static void MergeExtractedChildren(ResolvedDependency dstResolvedDependency,
            ResolvedDependency srcResolvedDependency)
        {
            var childrenToAdd = srcResolvedDependency.Children.Where(child =>
                !dstResolvedDependency.Children.Any(existingChild => existingChild.Equals(child)));
            dstResolvedDependency.Children.AddRange(childrenToAdd);
        }
    }
}
