/*
 * Resolves the dependency tree of a Bower project that was found through a bower.json match. It
 * checks through the injected service that Bower is available, then asks that service for the
 * installed tree of the file's folder. The tree is flattened with the text-tree resolver, and the
 * outcome is reported as a status on the result instead of being thrown.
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

namespace Peldera.SourceResolver
{
    public sealed class BowerDependencyResolver : IDependencyResolver, IDependencyResolutionConfiguration
    {
        private static readonly IExtendedLogger Logger = LogManager.GetCurrentClassLogger();
        private const string BowerJson = "bower.json";
        private readonly IBowerService _bowerService;

        public BowerDependencyResolver(IBowerService bowerService)
        {
            _bowerService = bowerService;
        }

        public ScanFilePattern SupportedFilePatterns => new ScanFilePattern(BowerJson);

        public DependencyType DependencyType => DependencyType.Bower;

        public DependencyResolutionResult ResolveDependencies(string baseDirectory, string relativeFilePath, ResolveOptions resolveOptions, IScanMetadataCollectionScope scope)
        {
            // The argument checks run before the diagnostic scope is opened.
            Ensure.NotNullOrWhitespace(nameof(baseDirectory), baseDirectory);
            Ensure.NotNullOrWhitespace(nameof(relativeFilePath), relativeFilePath);

            using (scope.StartNewScope(nameof(BowerDependencyResolver)))
            {
                // Despite its name, this is the full path of the matched bower.json, and its
                // folder is taken below.
                var projectDirectoryFullPath = Path.Combine(baseDirectory, relativeFilePath);
                // The result starts as Failure, so the early return when Bower is missing reports
                // Failure with no dependencies.
                var result = new DependencyResolutionResult { PackageManagerFile = relativeFilePath, DependencyResolverStatus = DependencyResolverStatus.Failure };
                if (!_bowerService.IsInstalled())
                {
                    Logger.Error("Bower package manager is not installed");
                    return result;
                }

                try
                {
                    var projectBaseDir = Path.GetDirectoryName(projectDirectoryFullPath);
                    var installedDependencies = _bowerService.ResolveDependencyTree(projectBaseDir);
                    result.Dependencies.AddRange(TextTreeDependencyResolver<BowerTextTreeRow>.ResolveTreeDependencies(installedDependencies).EmptyIfNull());
                    result.DependencyResolverStatus = DependencyResolverStatus.Success;
                }
                catch (PackageManagerException bowerError)
                {
                    // Package manager errors carry their own status, which is copied onto the
                    // result; any other exception maps to Error.
                    bowerError.Log(Logger);
                    result.DependencyResolverStatus = bowerError.Status;
                }
                catch (Exception ex)
                {
                    Logger.Error("BowerDependencyResolver failed.", ex);
                    result.DependencyResolverStatus = DependencyResolverStatus.Error;
                }

                return result;
            }
        }
    }
}
