/*
 * Resolves yarn dependencies for a package.json or yarn.lock file by working in that file's
 * directory. It fails early with YarnMissingInstallError when the yarn service reports yarn is not
 * installed. Otherwise it runs the yarn build command to produce a yarn.lock if none exists, then
 * hands the directory to the dependencies provider. A PackageManagerException supplies its own
 * status, and other exceptions become Error and are logged with the relative file path.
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
    using Peldera.SourceResolver.Yarn;

    using Constants = Peldera.SourceResolver.Constants;
    using Logger = Peldera.Logging.Abstractions.Interfaces.IExtendedLogger;

    public sealed class YarnDependencyResolver : IDependencyResolver, IDependencyResolutionConfiguration
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IYarnService _yarnService;
        private readonly IYarnDependenciesProvider _yarnDependenciesProvider;

        private const string YarnLockFileName = "yarn.lock";
        private const string PackageJsonFileName = "package.json";

        public YarnDependencyResolver(
            IYarnDependenciesProvider yarnDependenciesProvider,
            IYarnService yarnService)
        {
            this._yarnDependenciesProvider = yarnDependenciesProvider;
            this._yarnService = yarnService;
        }

        public ScanFilePattern SupportedFilePatterns => new ScanFilePattern($"{YarnDependencyResolver.PackageJsonFileName}, {YarnDependencyResolver.YarnLockFileName}");

        public DependencyType DependencyType => DependencyType.Yarn;

        public DependencyResolutionResult ResolveDependencies(string baseDirectory, string relativeFilePath, ResolveOptions resolveOptions, IScanMetadataCollectionScope scope)
        {
            // These guards throw before the scope is opened, so invalid arguments escape as
            // exceptions instead of becoming a status.
            Ensure.NotNullOrWhitespace(nameof(baseDirectory), baseDirectory);
            Ensure.NotNullOrWhitespace(nameof(relativeFilePath), relativeFilePath);

            using (scope.StartNewScope(nameof(YarnDependencyResolver)))
            {
                var filePath = Path.Combine(baseDirectory, relativeFilePath);
                var packageManagerResult = new DependencyResolutionResult
                                               {
                                                   PackageManagerFile = relativeFilePath,
                                                   DependencyResolverStatus = DependencyResolverStatus.YarnMissingInstallError
                                               };

                if (!this._yarnService.IsInstalled())
                {
                    packageManagerResult.DependencyResolverStatus = DependencyResolverStatus.YarnMissingInstallError;
                    Logger.Error("Yarn package manager is not installed");
                    return packageManagerResult;
                }

                try
                {
                    // Only the file's directory is used, so package.json and yarn.lock in the same
                    // directory resolve the same lock file.
                    packageManagerResult.Dependencies.AddRange(this.ResolveFileDependencies(Path.GetDirectoryName(filePath)));
                    packageManagerResult.DependencyResolverStatus = DependencyResolverStatus.Ok;
                }
                catch (PackageManagerException e)
                {
                    e.Log(Logger);
                    packageManagerResult.DependencyResolverStatus = e.Status;
                }
                catch (Exception e)
                {
                    Logger.Error($"Exception was thrown while trying to resolve file {relativeFilePath} with Resolver {typeof (YarnDependencyResolver)}", e);
                    packageManagerResult.DependencyResolverStatus = DependencyResolverStatus.Error;
                }

                return packageManagerResult;
            }
        }

        private List<ResolvedDependency> ResolveFileDependencies(string workingDirectory)
        {
            // The build command runs only when yarn.lock is absent. An existing lock file is
            // parsed as it stands.
            if (!File.Exists(Path.Combine(workingDirectory, YarnDependencyResolver.YarnLockFileName)))
            {
                this._yarnService.RunBuildCommand(workingDirectory, false);
            }

            // Parse errors and build command failures thrown here are caught by the caller and
            // mapped to a status.
            return this._yarnDependenciesProvider.ParseYarnLockFile(workingDirectory).ToList();
        }
    }
}
