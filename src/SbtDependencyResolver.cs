/*
 * Resolves a build.sbt project's dependencies by asking the sbt service for Ivy reports, turning
 * each report into a dependency tree, and merging the trees into one collection. The result starts
 * as SbtRunningError and is returned unchanged when sbt is not installed for the project's
 * directory. A report that fails to parse is logged and skipped while the other reports still
 * contribute, but the whole result is then marked IvyReportParseError. A PackageManagerException
 * supplies its own status, and any other failure yields Error.
 */
namespace Peldera.SourceResolver
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Peldera.Infra;
    using Peldera.Logging;
    using Peldera.Logging.Logger;
    using Peldera.SourceResolver.Exceptions;
    using Peldera.SourceResolver.Model.Internal;
    using Peldera.SourceResolver.Pipeline.Common.Diagnostics;
    using MoreLinq;

    using Logger = Peldera.Logging.Abstractions.Interfaces.IExtendedLogger;

    public sealed class SbtDependencyResolver : IDependencyResolver, IDependencyResolutionConfiguration
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly ISbtService _sbtService;

        private const string BuildSbt = "build.sbt";

        public SbtDependencyResolver(ISbtService sbtService)
        {
            this._sbtService = sbtService;
        }

        public ScanFilePattern SupportedFilePatterns => new ScanFilePattern(SbtDependencyResolver.BuildSbt);

        public DependencyType DependencyType => DependencyType.Sbt;

        public DependencyResolutionResult ResolveDependencies(string baseDirectory, string relativeFilePath, ResolveOptions resolveOptions, IScanMetadataCollectionScope scope)
        {
            // These guards throw before the scope is opened, so invalid arguments escape as
            // exceptions instead of becoming a status.
            Ensure.NotNullOrWhitespace(nameof(baseDirectory), baseDirectory);
            Ensure.NotNullOrWhitespace(nameof(relativeFilePath), relativeFilePath);

            using (scope.StartNewScope(nameof(SbtDependencyResolver)))
            {
                var fullFilePath = Path.Combine(baseDirectory, relativeFilePath);

                // SbtRunningError is the status returned when the install check fails. The catch
                // blocks below overwrite it.
                var packageManagerResult = new DependencyResolutionResult()
                                               {
                                                   PackageManagerFile = relativeFilePath,
                                                   DependencyResolverStatus = DependencyResolverStatus.SbtRunningError
                                               };

                // The install check uses the directory that contains build.sbt, not the base
                // directory.
                if (!this._sbtService.IsInstalled(new FileInfo(fullFilePath).DirectoryName))
                {
                    return packageManagerResult;
                }

                try
                {
                    var ivyReports = this._sbtService.ResolveDependencies(fullFilePath);
                    var dependencies = new List<IReadOnlyCollection<ResolvedDependency>>();
                    // Once any report fails, this stays IvyReportParseError, and later successful
                    // reports do not reset it.
                    var keepStatus = DependencyResolverStatus.Ok;
                    foreach (var ivyReport in ivyReports)
                    {
                        try
                        {
                            var ivyReportDependencies = ivyReport.ToResolvedDependenciesTree();
                            dependencies.Add(BuildTree(ivyReportDependencies));
                        }
                        catch (Exception e)
                        {
                            Logger.Error($"{nameof(SbtDependencyResolver)} failed while trying to resolve an ivyReport.", e, new { ivyReport });
                            keepStatus = DependencyResolverStatus.IvyReportParseError;
                            Console.WriteLine(e);
                        }
                    }

                    // Returning from inside the using block still disposes the scope.
                    return new DependencyResolutionResult(MergeDependencies(dependencies))
                               {
                                   PackageManagerFile = relativeFilePath,
                                   DependencyResolverStatus = keepStatus
                               };
                }
                catch (PackageManagerException e)
                {
                    e.Log(Logger);
                    packageManagerResult.DependencyResolverStatus = e.Status;
                }
                catch (Exception e)
                {
                    Logger.Error($"{nameof(SbtDependencyResolver)} failed.", e);
                    packageManagerResult.DependencyResolverStatus = DependencyResolverStatus.Error;
                }

                return packageManagerResult;
            }
        }

        /// <summary>
        /// Wires parent and child links in place on the ResolvedDependency objects. For each entry
        /// and each of its parent ids, every entry with that id gains the current entry as a child.
        /// For example, if B lists parent A, then A receives child B. The nested search is
        /// quadratic in the number of entries.
        /// </summary>
        private static IReadOnlyCollection<ResolvedDependency> BuildTree(IReadOnlyCollection<SbtResolvedDependency> sbtDependencies)
        {
            foreach (var sbtResolvedDependency in sbtDependencies)
            {
                foreach (var resolvedDependencyParentId in sbtResolvedDependency.Parents)
                {
                    sbtDependencies.Where(e => e.ResolvedDependency.Id.Equals(resolvedDependencyParentId))
                                   .ForEach(e => e.ResolvedDependency.AddChild(sbtResolvedDependency.ResolvedDependency.Id));
                }
            }

            return sbtDependencies.Select(e => e.ResolvedDependency)
                                  .ToArray();
        }

        /// <summary>
        /// The first report's entries seed a dictionary keyed by Id. Every entry from the remaining
        /// reports is then folded in through AddOrMergeValue. ToDictionary throws on a repeated Id
        /// within the first report, and that exception reaches the outer Exception catch as an
        /// Error status.
        /// </summary>
        private static IReadOnlyCollection<ResolvedDependency> MergeDependencies(List<IReadOnlyCollection<ResolvedDependency>> allDependencies)
        {
            // This is reached when every report failed to parse or no reports were returned, and
            // it yields an empty collection.
            if (allDependencies.None())
            {
                return new List<ResolvedDependency>();
            }

            var firstList = allDependencies.First()
                                           .ToDictionary(e => e.Id, e => e);

            allDependencies.Skip(1)
                           .SelectMany(e => e)
                           .ForEach(e => firstList.AddOrMergeValue(e));

            return firstList.Values.ToArray();
        }
    }
}
