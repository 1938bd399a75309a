/*
 * Builds per-manifest resolve settings for npm projects from the list of scanned relative paths.
 * GenerateResolveOptions walks the manifests from shortest path to longest. For each one it
 * derives the install flag, Lerna use and hoisting, and whether the Yarn resolver should handle
 * it. A hoisted Lerna root or a Yarn workspaces root also marks every manifest below its folder as
 * ignored and drops them from the queue, so they get no configuration of their own. Yarn detection
 * relies on the path list and on reading the manifest's workspaces key from disk.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using Peldera.Infra;
using Peldera.SourceResolver.Exceptions;
using Newtonsoft.Json;

namespace Peldera.SourceResolver
{
    [UsedImplicitly]
    public sealed class NpmResolveOptionsAnalyzer : IResolveOptionsAnalyzer
    {
        private const string LernaJsonFileName = "lerna.json";
        private readonly YarnDependencyResolver _yarnDependencyResolver;
        private readonly IConfigurationFileProvider _configurationFileProvider;
        private readonly INpmService _npmService;

        public NpmResolveOptionsAnalyzer(
            INpmService npmService,
            YarnDependencyResolver yarnDependencyResolver,
            IConfigurationFileProvider configurationFileProvider)
        {
            _npmService = npmService;
            _yarnDependencyResolver = yarnDependencyResolver;
            _configurationFileProvider = configurationFileProvider;
        }

        public DependencyResolutionConfiguration GenerateResolveOptions(
            IReadOnlyCollection<string> relativeFilePaths,
            string baseDirectory,
            ScanArguments clientScanArguments)
        {
            var resolveConfiguration = new DependencyResolutionConfiguration();
            var configurationFilePath = _configurationFileProvider.GetConfigurationFilePath(
                baseDirectory,
                Constants.Npm.ConfigurationFileName);
            // Ordering by length puts a folder's manifest before any manifest nested under it,
            // because a nested path is always longer; the nested-removal step below depends on
            // this. The suffix test runs on the lower-cased path.
            var packageJsons = relativeFilePaths
                .Where(e => e.ToLower().EndsWith(Constants.Npm.ManifestFileName))
                .OrderBy(e => e.Length)
                .ToList();

            while (packageJsons.Any())
            {
                var packageJson = packageJsons.First();
                var relativeDirectory = Path.GetDirectoryName(packageJson);
                var projectDirectoryFullPath = Path.Combine(baseDirectory, Path.GetDirectoryName(packageJson));
                // An install is chosen when the npm service reports false for the package-lock
                // setting of the project folder; it only matters later if no lock file exists
                // there.
                var installDependencies = !_npmService.GetPackageLockConfigValue(projectDirectoryFullPath);
                // For a root manifest the directory is empty, so the candidate is just lerna.json;
                // Lerna is used only when that exact relative path, compared ignoring case, is
                // among the scanned files.
                var potentialLernaConfigPath = Path.Combine(Path.GetDirectoryName(packageJson), LernaJsonFileName);
                var resolveWithLerna = relativeFilePaths.Any(e => potentialLernaConfigPath.EqualsIgnoreCase(e));
                var lernaHoist = resolveWithLerna && clientScanArguments.ShouldUseHoistFlagWhenUseLerna;

                var (useYarnDependencyResolver, isYarnWorkspacesProject) = ShouldUseYarnDependencyResolver(
                    relativeFilePaths,
                    relativeDirectory,
                    Path.Combine(baseDirectory, packageJson));

                // The configuration file path was looked up once in baseDirectory and is shared by
                // every manifest's options.
                resolveConfiguration.FileResolveConfigurations.Add(
                    packageJson,
                    new ResolvingConfiguration()
                    {
                        ResolveOptions = new NpmResolveOptions(
                            installDependencies,
                            resolveWithLerna,
                            lernaHoist,
                            configurationFilePath),
                        DependencyResolver = useYarnDependencyResolver ? _yarnDependencyResolver : null
                    });

                packageJsons.Remove(packageJson);

                if ((resolveWithLerna && clientScanArguments.ShouldUseHoistFlagWhenUseLerna) || isYarnWorkspacesProject)
                {
                    IEnumerable<string> nestedPackageJsons =
                        packageJsons
                            .Where(e => !e.EqualsIgnoreCase(packageJson))
                            .Where(e => Path.GetDirectoryName(e).IsInDirectory(Path.GetDirectoryName(packageJson)))
                            .ToList();

                    resolveConfiguration.IgnoreFiles.AddRange(nestedPackageJsons);

                    foreach (var nestedPackageJson in nestedPackageJsons)
                    {
                        packageJsons.Remove(nestedPackageJson);
                    }
                }
            }

            return resolveConfiguration;
        }

        /// <summary>
        /// Yarn handles a manifest when a Yarn lock or Yarn configuration file is listed in the
        /// same folder, or the manifest declares workspaces, and no npm lock file is listed there;
        /// a listed npm lock file always wins. The workspaces result is returned separately because
        /// it also drives the ignoring of nested manifests.
        /// </summary>
        private (bool shouldResolve, bool isYarnWorkspacesProject) ShouldUseYarnDependencyResolver(
            IReadOnlyCollection<string> relativeFilePaths,
            string relativeDirectory,
            string basePackageJsonPath)
        {
            var yarnLockExists =
                this.FileExistsInSameRelativeDirectoryInList(
                    relativeFilePaths,
                    relativeDirectory,
                    Constants.Yarn.LockFileName);

            var yarnrcExists =
                this.FileExistsInSameRelativeDirectoryInList(
                    relativeFilePaths,
                    relativeDirectory,
                    Constants.Yarn.ConfigurationFileName);

            var packageLockExists =
                this.FileExistsInSameRelativeDirectoryInList(
                    relativeFilePaths,
                    relativeDirectory,
                    Constants.Npm.LockFileName);

            var isYarnWorkspacesProject = IsYarnWorkspacesProject(basePackageJsonPath);

            var shouldUseYarnDependencyResolver =
                (yarnLockExists || yarnrcExists || isYarnWorkspacesProject) && !packageLockExists;

            return (shouldUseYarnDependencyResolver, isYarnWorkspacesProject);
        }

        /// <summary>
        /// The whole file is lower-cased before parsing, so a workspaces key in any casing counts,
        /// and only a top-level workspaces token is checked. A missing file reads as false, while
        /// malformed JSON becomes a PrerequisiteException carrying the parser error.
        /// </summary>
        private bool IsYarnWorkspacesProject(string packageJsonPath)
        {
            if (!File.Exists(packageJsonPath))
            {
                return false;
            }

            try
            {
                dynamic json = JsonConvert.DeserializeObject(File.ReadAllText(packageJsonPath).ToLower());
                return json.SelectToken("workspaces") != null;
            }
            catch (JsonException jsonException)
            {
                throw new PrerequisiteException(
                    "File package.json is not a valid Json",
                    ResolvingModuleType.ExternalPackageManagersVerification,
                    string.Empty,
                    $"File {packageJsonPath} could not be deserialized as a dynamic json",
                    jsonException.ToString());
            }
        }

        /// <summary>
        /// Checks only the scanned path list, not the disk; both the file name and the folder must
        /// match, ignoring case.
        /// </summary>
        private bool FileExistsInSameRelativeDirectoryInList(
            IReadOnlyCollection<string> relativeFilePaths,
            string relativeDirectory,
            string fileName)
        {
            return relativeFilePaths.Any(e =>
                Path.GetFileName(e).EqualsIgnoreCase(fileName) &&
                Path.GetDirectoryName(e).EqualsIgnoreCase(relativeDirectory));
        }
    }
}
