/*
 * Resolves a NuGet project file into dependencies by asking the NuGet service for a lock file and
 * flattening it. ResolveDependencies checks the NuGet installation and passes an optional config
 * path from NugetResolveOptions. It then visits every target framework in the lock file, keeping
 * only Project and Package entries. CreateResolvedDependencies turns each entry and its listed
 * children into resolved dependencies, all passed through AddOrMergeValue into one dictionary
 * shared across frameworks, whose values become the result. Failures after the blank-argument
 * checks are reported as statuses rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using Peldera.Infra;
using Peldera.Logging;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Exceptions;
using Peldera.SourceResolver.Model.Internal;
using Peldera.SourceResolver.Pipeline.Common.Diagnostics;
using MoreLinq.Extensions;

namespace Peldera.SourceResolver
{
    [UsedImplicitly]
    public sealed class NugetDependencyResolver : IDependencyResolver, IDependencyResolutionConfiguration
    {
        private readonly INugetService _nugetService;

        private static readonly IExtendedLogger Logger = Peldera.Logging.Logger.LogManager.GetCurrentClassLogger();

        public NugetDependencyResolver(INugetService nugetService)
        {
            _nugetService = nugetService;
        }

        public ScanFilePattern SupportedFilePatterns => Constants.Nuget.ManifestFilePattern;

        public DependencyType DependencyType => DependencyType.Nuget;

        public DependencyResolutionResult ResolveDependencies(
            string baseDirectory,
            string relativeFilePath,
            ResolveOptions resolveOptions,
            IScanMetadataCollectionScope scope)
        {
            Ensure.NotNullOrWhitespace(nameof(baseDirectory), baseDirectory);
            Ensure.NotNullOrWhitespace(nameof(relativeFilePath), relativeFilePath);

            using (var internalScope = scope.StartNewScope("NugetDependencyResolver"))
            {
                var absoluteFilePath = Path.Combine(baseDirectory, relativeFilePath);
                // PrerequisiteFailureNuget is the status left in place when NuGet is not
                // installed.
                var resolutionResult = new DependencyResolutionResult(null)
                {
                    PackageManagerFile = relativeFilePath,
                    DependencyResolverStatus = DependencyResolverStatus.PrerequisiteFailureNuget
                };

                if (!_nugetService.IsInstalled())
                {
                    Logger.Error("Nuget package manager is not installed");
                    return resolutionResult;
                }

                try
                {
                    string nugetConfigFilePath = null;
                    // Any other options type, or NugetResolveOptions without a config path, leaves
                    // the config path null.
                    if (resolveOptions is NugetResolveOptions nugetResolveOptions)
                    {
                        nugetConfigFilePath = nugetResolveOptions.NugetConfigFullPath.HasValue ? nugetResolveOptions.NugetConfigFullPath.Value : null;
                    }

                    var lockFile = _nugetService.ResolveDependencies(absoluteFilePath, internalScope, nugetConfigFilePath);

                    // Success is set before the lock file is inspected, so an absent lock file, or
                    // one without target frameworks, still reports success with no dependencies.
                    resolutionResult.DependencyResolverStatus = DependencyResolverStatus.Success;

                    if (lockFile.HasValue && lockFile.Value?.TargetFrameWorks != null)
                    {
                        var allDependencies = new Dictionary<ResolvedDependencyId, ResolvedDependency>();

                        // Every framework writes to the same dictionary, so a package listed under
                        // several frameworks is passed to AddOrMergeValue once per framework. Each
                        // framework name is also recorded as a diagnostic value on the internal
                        // scope.
                        lockFile.Value.TargetFrameWorks.ForEach(targetFramework =>
                        {
                            var (framework, dependencies) = targetFramework;
                            internalScope.AddDiagnosticStringValue("targetFramework", framework);

                            dependencies.Where(e => IsSupportedDependencyType(e.Value.Type))
                                        .ForEach(dependency =>
                                        {
                                            CreateResolvedDependencies(
                                                allDependencies,
                                                dependency.Key,
                                                dependency.Value,
                                                dependencies);
                                        });
                        });

                        resolutionResult.Dependencies.AddRange(allDependencies.Values.EmptyIfNull());
                        resolutionResult.DependencyResolverStatus = DependencyResolverStatus.Success;
                    }
                    else if (lockFile.HasValue)
                    {
                        Logger.Warning("Lock file contains no target frameworks. probably no project contains no dependencies");
                    }
                }
                catch (PackageManagerException pme)
                {
                    pme.Log(Logger);
                    resolutionResult.DependencyResolverStatus = pme.Status;
                }
                catch (Exception exception)
                {
                    Logger.Error("NugetDependencyResolver failed.", exception);
                    resolutionResult.DependencyResolverStatus = DependencyResolverStatus.SourceResolverFailed;
                }

                return resolutionResult;
            }
        }

        private static bool IsSupportedDependencyType(NugetDependencyType dependencyType)
        {
            return dependencyType == NugetDependencyType.Project || dependencyType == NugetDependencyType.Package;
        }

        private static void CreateResolvedDependencies(
            Dictionary<ResolvedDependencyId, ResolvedDependency> allResolvedDependencies,
            string dependencyName,
            ProjectLockFileDependency lockFileDependency,
            Dictionary<string, ProjectLockFileDependency> projectLockFileDependencies)
        {
            var resolvedDependency = ResolvedDependencyCreator.CreateNuget(
                dependencyName,
                lockFileDependency.Version,
                lockFileDependency.Type == NugetDependencyType.Project);

            lockFileDependency.Dependencies.EmptyIfNull().ForEach(e =>
            {
                var (name, _) = e;
                var lockFileDependencyChild = projectLockFileDependencies.FirstOrDefault(entry => entry.Key.EqualsIgnoreCase(name)).Value;
                if (lockFileDependencyChild == null)
                {
                    return;
                }
                var lockFileDependencyChildResolvedDependency = ResolvedDependencyCreator.CreateNuget(name, lockFileDependencyChild.Version, false);
                resolvedDependency.AddChild(lockFileDependencyChildResolvedDependency.Id);
                allResolvedDependencies.AddOrMergeValue(lockFileDependencyChildResolvedDependency);
            });

            allResolvedDependencies.AddOrMergeValue(resolvedDependency);
        }
    }
}
