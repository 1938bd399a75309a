/*
 * Builds resolved dependencies for a yarn project directory from its yarn.lock and package.json.
 * The lock file is parsed into entries keyed by their header specifiers. The package.json
 * dependencies and devDependencies are turned into "name@range" keys, which flag matching entries
 * as direct and, for devDependencies, as development. Each entry then becomes a ResolvedDependency
 * whose children are found by matching each listed child specifier against the lock keys.
 */
namespace Peldera.SourceResolver
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Peldera.Infra;

    public sealed class YarnDependenciesProvider : IYarnDependenciesProvider
    {
        private readonly IJsonFileParser _jsonParser;

        public YarnDependenciesProvider(IJsonFileParser jsonParser)
        {
            this._jsonParser = jsonParser;
        }

        public IEnumerable<ResolvedDependency> ParseYarnLockFile(
            string dirPath)
        {
            return CreateDependencies(GetDependenciesById(dirPath));
        }

        private Dictionary<string, YarnPackageLockDependency> GetDependenciesById(string dirPath)
        {
            Ensure.NotNullOrWhitespace(nameof(dirPath), dirPath);

            // Missing lock or manifest files surface as exceptions to the caller, which reports
            // them as a status.
            var dependencies = YarnLockParser.ParseFile(Path.Combine(dirPath, Constants.Yarn.LockFileName));
            var packageJsonPath = Path.Combine(dirPath, Constants.Yarn.ManifestFileName);
            var parsedPackageJson = this._jsonParser.Parse<PackageJsonData>(packageJsonPath);
            // A null dependency map, such as a package.json without devDependencies, yields no
            // keys.
            var dependenciesKeys = ConvertToPackageKeys(parsedPackageJson.Dependencies);
            var devDependenciesKeys = ConvertToPackageKeys(parsedPackageJson.DevDependencies);

            // devDependencies are included in the direct set, so a dev package ends up with both
            // IsDirect and IsDevelopment set. MarkDevPackages must run on the same dictionary for
            // that to happen.
            MarkDirectPackages(dependenciesKeys.Concat(devDependenciesKeys), dependencies);
            MarkDevPackages(devDependenciesKeys, dependencies);
            return dependencies;
        }

        private static IReadOnlyCollection<string> ConvertToPackageKeys(Dictionary<string, string> dependencies)
        {
            return dependencies.EmptyIfNull()
                               .Select(GeneratePackageKey)
                               .ToList();
        }

        private static void MarkDirectPackages(
            IEnumerable<string> packageKeys,
            Dictionary<string, YarnPackageLockDependency> dependencies)
        {
            foreach (var packageKey in packageKeys)
            {
                // A lock key can list several specifiers separated by ", ", for example
                // "lodash@^4.0.0, lodash@^4.17.0". A package key matches when it equals any one of
                // them, and only the first matching lock key is flagged.
                var firstOrNone = dependencies.Keys
                                              .Where(k => k.Split(", ").Contains(packageKey))
                                              .FirstOrNone();

                if (firstOrNone.HasValue)
                {
                    dependencies[firstOrNone.Value].IsDirect = true;
                }
            }
        }

        private static void MarkDevPackages(
            IEnumerable<string> packageKeys,
            Dictionary<string, YarnPackageLockDependency> dependencies)
        {
            foreach (var packageKey in packageKeys)
            {
                var firstOrNone = dependencies.Keys
                                              .Where(k => k.Split(", ").Contains(packageKey))
                                              .FirstOrNone();

                if (firstOrNone.HasValue)
                {
                    dependencies[firstOrNone.Value].IsDevelopment = true;
                }
            }
        }

        /// <summary>
        /// For example, {"react": "^16.0.0"} becomes "react@^16.0.0", which is the same form the
        /// lock parser produces for header specifiers.
        /// </summary>
        private static string GeneratePackageKey(KeyValuePair<string, string> package)
        {
            return package.Key + "@" + package.Value;
        }

        private static IReadOnlyCollection<ResolvedDependency> CreateDependencies(
            Dictionary<string, YarnPackageLockDependency> yarnDependencies)
        {
            var result = new List<ResolvedDependency>();
            foreach (var (packageWithVersion, packageRelatedData) in yarnDependencies)
            {
                // A key with no '@' fails the name match, and its entry is left out of the result.
                if (TryGetNameFromKey(packageWithVersion, out var packageName))
                {
                    var resolvedPath = string.Empty;

                    if (packageRelatedData.Resolved != null)
                    {
                        // Anything after '#' is dropped, so "pkg.tgz#abc" becomes "pkg.tgz". A
                        // missing resolved field leaves an empty path.
                        resolvedPath = packageRelatedData.Resolved.Split('#').First();
                    }

                    var resolvedDependency = ResolvedDependencyCreator.CreateYarn(
                        packageName,
                        packageRelatedData.Version,
                        packageRelatedData.IsDevelopment,
                        packageRelatedData.IsDirect,
                        resolvedPath);

                    AddChildDependencies(packageRelatedData.AllDependencies, yarnDependencies, resolvedDependency);
                    result.Add(resolvedDependency);
                }
            }

            return result;
        }

        private static void AddChildDependencies(
            IEnumerable<string> valueDependencies,
            Dictionary<string, YarnPackageLockDependency> lockDependencies,
            ResolvedDependency yarnResolvedDependency)
        {
            // Children are "name@range" strings from the lock parser. A child that matches no lock
            // key is dropped silently.
            foreach (var child in valueDependencies.EmptyIfNull())
            {
                var keyToAssociateTheResolvedDependency = lockDependencies.Keys
                                     .FirstOrDefault(k => k.Split(", ").Contains(child));

                if (keyToAssociateTheResolvedDependency != null)
                {
                    var childDependency = lockDependencies[keyToAssociateTheResolvedDependency];

                    if (TryGetNameFromKey(keyToAssociateTheResolvedDependency, out var childName))
                    {
                        // The child id uses the matched entry's locked version, not the range the
                        // parent asked for.
                        yarnResolvedDependency.AddChild(new ResolvedDependencyId(childName, childDependency.Version));
                    }
                }
            }
        }

        private static bool TryGetNameFromKey(string yarnDependencyKey, out string name)
        {
            // Explanation for the @ issue.
            // Our dependency may on with the prefix of '@' version, so when we matching the name, since match is greedy first character match will immediately successes, since we may have
            // a beginning '@' character, it will success and the match wont find any optional match.
            // Consider this rows as matching pattern *@${version}
            // 1:@adal/lib@^1.0.2 -> */lib@^1.0.2
            // 2:limit-at-adal/lib@^1.0.2 -> *@adal/lib@^1.0.2, probably will take the beginning @ character as the first match.
            // We need to split and take the first one, since we don't want to find the version in the matching name/
            // "package... entry has more than one version, for example: "optimize-css-assets-webpack-plugin@^5.0.1", "optimize-css-assets-webpack-plugin@^5.0.3"
            const string packageVersionPattern = @"(?<package>.*)@(?<version>.*)";
            // Only the first specifier of a multi-specifier key is used. Because the package group
            // is greedy, the split falls on the last '@'. For example, "@adal/lib@^1.0.2,
            // @adal/lib@^1.1.0" becomes "@adal/lib@^1.0.2", with name "@adal/lib" and version
            // "^1.0.2".
            var match = Regex.Match(
                yarnDependencyKey.Split(", ").First(),
                packageVersionPattern,
                RegexOptions.Compiled);

            // On a failed match the group value is an empty string, so name is empty whenever
            // false is returned.
            name = match.Groups["package"].Value;
            return match.Success;
        }
    }
}
