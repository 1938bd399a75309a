/*
 * Reads a packages.config manifest as XML and turns each listed package into a dependency.
 * ResolveDependencies joins the base directory and relative path, opens a child diagnostic scope,
 * and passes the full path to GetDirectDependenciesFromFile. Any exception from opening,
 * deserializing or mapping the file is logged and reported as an Error status instead of
 * propagating. In both cases the caller gets a result that names the manifest file.
 */
namespace Peldera.SourceResolver
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;

    using Peldera.Logging;
    using Peldera.Logging.Logger;
    using Peldera.Logging.Abstractions.Interfaces;
    using Peldera.SourceResolver.Model.Internal;
    using Peldera.SourceResolver.Pipeline.Common.Diagnostics;

    using ILogger = Peldera.Logging.Abstractions.Interfaces.IExtendedLogger;

    /// <summary>
    /// NuGet v3 legacy manifest (packages.config) project resolver
    /// </summary>
    public sealed class NugetLegacyDependencyResolver : IDependencyResolver, IDependencyResolutionConfiguration
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Resolve nuget v3 direct dependencies from packages.config file.
        /// </summary>
        public DependencyResolutionResult ResolveDependencies(
            string baseDirectory,
            string relativeFilePath,
            ResolveOptions resolveOptions,
            IScanMetadataCollectionScope scope)
        {
            using (var innerScope = scope.StartNewScope(nameof(NugetLegacyDependencyResolver)))
            {
                // The result is built before the try so that the failure path can still return it
                // with the file name filled in.
                var packageManagerResult = new DependencyResolutionResult
                                               {
                                                   PackageManagerFile = relativeFilePath
                                               };

                try
                {
                    var fullFilePath = Path.Combine(baseDirectory, relativeFilePath);

                    var dependencies = GetDirectDependenciesFromFile(innerScope, fullFilePath);
                    // The Select returned by the helper is enumerated here, after its stream is
                    // closed. This works because the package list is already deserialized into
                    // memory, and any exception raised while mapping entries surfaces inside this
                    // try.
                    packageManagerResult.Dependencies.AddRange(dependencies);

                    packageManagerResult.DependencyResolverStatus = DependencyResolverStatus.Ok;
                }
                catch (Exception e)
                {
                    Logger.Error(
                        $"{nameof(NugetLegacyDependencyResolver)} failed.",
                        e,
                        new { fileName = relativeFilePath });

                    packageManagerResult.DependencyResolverStatus = DependencyResolverStatus.Error;
                }

                return packageManagerResult;
            }
        }

        private static IEnumerable<ResolvedDependency> GetDirectDependenciesFromFile(IScanMetadataCollectionScope internalScope, string fullFilePath)
        {
            // FileMode.Open throws when the file is absent, and the caller's catch turns that into
            // an Error status.
            using (var stream = new FileStream(fullFilePath, FileMode.Open, FileAccess.Read))
            {
                var nugetLegacyPackages = (NugetLegacyPackages)new XmlSerializer(typeof(NugetLegacyPackages)).Deserialize(stream);

                // Covers both a null root object and a root without a package list. The diagnostic
                // is recorded before throwing so the scope keeps the reason.
                if (nugetLegacyPackages?.Packages == null)
                {
                    internalScope.AddDiagnosticStringValue("fileContent", "Unexpected file contents");
                    throw new Exception("Unexpected contents in nuget legacy manifest file");
                }

                // Every entry is mapped with the same fixed true argument and the Library module
                // type. Only the name, version and development flag come from the entry.
                return nugetLegacyPackages.Packages.Select(e => new ResolvedDependency(e.Name, e.Version, true, e.IsDevelopment, ResolvingModuleType.Library));
            }
        }

        /// <summary>
        ///  * MSBuild default: packages.config
        ///  * Knock out (https://github.com/aspnet/Knockout/blob/master/Knockout.Core/packages.config)
        /// </summary>
        public ScanFilePattern SupportedFilePatterns => new ScanFilePattern(Constants.Nuget.LegacyManifestFileName);

        /// <summary>
        /// Return the dependency type that hte resolver supports
        /// </summary>
        public DependencyType DependencyType => DependencyType.Nuget;
    }
}
