/*
 * Resolves the dependencies of a pip requirements file. The resolver walks the Python versions
 * from the file's PipResolveOptions in priority order, creates a pip service for each and keeps
 * the first that reports itself installed. That service resolves a text tree of packages, which is
 * flattened, and packages named in the requirements file are marked as direct. The result starts
 * as Failure and is only overwritten by an exception's status, OtherError, or
 * Success/PartialSuccess once a tree comes back. Skipped services are disposed at once and the
 * chosen one in a finally block.
 */
using Autofac.Features.Indexed;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Exceptions;
using Peldera.SourceResolver.Pipeline.Common.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Peldera.SourceResolver.Pip
{
    public sealed class PipDependencyResolver : IDependencyResolver
    {
        private readonly IIndex<PythonVersion, IPipServiceFactory> _pipServiceFactories;
        /// <summary>
        /// Both accepted file names sit in one comma-separated string handed to a single
        /// ScanFilePattern.
        /// </summary>
        private const string RequirementsFileName = "requirements.txt,requirement.txt";

        internal static readonly ScanFilePattern PipRequirementsScanPattern = new ScanFilePattern(RequirementsFileName);

        private static readonly IExtendedLogger Logger = Logging.Logger.LogManager.GetCurrentClassLogger();

        public PipDependencyResolver(IIndex<PythonVersion, IPipServiceFactory> pipServiceFactories)
        {
            _pipServiceFactories = pipServiceFactories;
        }

        public DependencyType DependencyType => DependencyType.PythonPip;

        public DependencyResolutionResult ResolveDependencies(string baseDirectory,
                                                              string relativeFilePath,
                                                              Model.Internal.ResolveOptions resolveOptions,
                                                              IScanMetadataCollectionScope scope)
        {
            using (var innerScope = scope.StartNewScope(nameof(PipDependencyResolver)))
            {
                var fullFilePath = System.IO.Path.Combine(baseDirectory, relativeFilePath);
                // The cast throws InvalidCastException if the caller passes options of another
                // resolver type.
                var pipResolveOptions = (PipResolveOptions)resolveOptions;

                IEnumerable<PythonVersion> versionsByPriority = pipResolveOptions.VersionsByPriority;

                // This object is returned unchanged, still marked Failure, when no service is
                // installed; the catch blocks only change its status.
                DependencyResolutionResult result = new DependencyResolutionResult(dependencies: null) {
                    PackageManagerFile = relativeFilePath,
                    DependencyResolverStatus = DependencyResolverStatus.Failure
                };

                DependencyServiceResolutionResult<PipTextTreeRow> pipDependencyResult = null;
                IPipService pipService = null;

                // Overwritten in the loop whenever a service is chosen, and only reported in that
                // case.
                PythonVersion usedVersion = PythonVersion.Python3;

                // Count() enumerates the versions once here and the loop enumerates them again.
                innerScope.AddDiagnosticNumericValue("resolveVersionsCount", versionsByPriority.Count());

                // This loop sits outside the try blocks, so any exception while creating or
                // probing a service leaves the method instead of becoming a status.
                foreach (PythonVersion version in versionsByPriority)
                {
                    var tempPipService = _pipServiceFactories[version].Create();

                    if (!tempPipService.IsInstalled())
                    {
                        Logger.Info($"No installed tool was found for Python {version}, trying the fallback...");
                        // Only the chosen service is disposed later, so each rejected one must be
                        // disposed here.
                        tempPipService.Dispose();
                        continue;
                    }
                    pipService = tempPipService;
                    usedVersion = version;
                    break;

                }

                
                if (pipService != null)
                {
                    innerScope.AddDiagnosticStringValue("pythonSelectedVersion", usedVersion.ToString());

                    // A PackageManagerException supplies its own status, any other exception maps
                    // to OtherError; in both cases pipDependencyResult stays null and the failed
                    // result is returned.
                    try
                    {
                        pipDependencyResult = pipService.ResolveDependencies(fullFilePath, innerScope);
                    }
                    catch (PackageManagerException ex)
                    {
                        ex.Log(Logger);
                        result.DependencyResolverStatus = ex.Status;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("PipDependencyResolver failed.", ex);
                        result.DependencyResolverStatus = DependencyResolverStatus.OtherError;
                    }
                }
                else
                {
                    Logger.Error($"No Pip package manager is installed");
                }

                // The finally block disposes the service after the result, including the
                // requirements-file parsing, is built, and also when building it throws.
                try
                {
                    return pipDependencyResult == null 
                           ? result 
                           : PrepareDependencyResolutionResult(pipDependencyResult, fullFilePath, result);
                }
                finally
                {
                    pipService?.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads the package names listed in the requirements file into a set, flattens the
        /// resolved tree rows, and marks a row as direct when its name is in the set with exact
        /// string equality. For example, with only "requests" listed, a resolved "urllib3" pulled
        /// in by it stays transitive. The rows are appended to the passed result, whose status
        /// becomes PartialSuccess or Success by the service's partial flag.
        /// </summary>
        private static DependencyResolutionResult PrepareDependencyResolutionResult(DependencyServiceResolutionResult<PipTextTreeRow> resolvedDependencies,
                                                                                    string fullRequirementsFilePath,
                                                                                    DependencyResolutionResult dependencyResolutionResult)
        {
            var allPackageNames = RequirementsParser.GetPackageNames(fullRequirementsFilePath).ToHashSet();

            var resolvedTreeDependencies = TextTreeDependencyResolver<PipTextTreeRow>
                                           .ResolveTreeDependencies(resolvedDependencies.Dependencies)
                                           .EmptyIfNull();

            foreach (var resolvedDependency in resolvedTreeDependencies)
            {
                if (allPackageNames.Contains(resolvedDependency.Id.Name))
                {
                    resolvedDependency.IsDirect = true;
                }
            }

            dependencyResolutionResult.Dependencies.AddRange(resolvedTreeDependencies);
            dependencyResolutionResult.DependencyResolverStatus = resolvedDependencies.IsPartialResult
                                                                  ? DependencyResolverStatus.PartialSuccess
                                                                  : DependencyResolverStatus.Success;

            return dependencyResolutionResult;
        }

        /// <summary>
        /// Shares the same static pattern the options analyzer filters files with.
        /// </summary>
        public ScanFilePattern SupportedFilePatterns => PipRequirementsScanPattern;
    }
}
