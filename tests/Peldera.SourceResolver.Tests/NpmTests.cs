/*
 * Tests npm and yarn resolution end to end, plus the yarn.lock parser and one rule in
 * NpmDependencyResolver. Results come from Program.Resolve on temporary projects. Find picks one
 * dependency by exact name and version. The tests cover lock creation and dev filtering, installs
 * that write no lock, a hoisted lerna workspace, a yarn install followed by reading its lock,
 * failure limited to one manifest, and the resolver skipping package.json beside a yarn.lock.
 */
using System.IO;
using System.Linq;
using Peldera.SourceResolver.Pipeline.Common.Diagnostics;
using Xunit;

namespace Peldera.SourceResolver.Tests
{
    public sealed class NpmTests
    {
        /// <summary>
        /// Two production packages and one dev package. is-odd 3.0.1 pulls in is-number 6.0.0,
        /// which differs from the direct is-number 7.0.0, so two versions of is-number are
        /// resolved.
        /// </summary>
        private const string Manifest = "{\"name\":\"app\",\"version\":\"1.0.0\",\"dependencies\":{\"is-number\":\"7.0.0\",\"is-odd\":\"3.0.1\"},\"devDependencies\":{\"left-pad\":\"1.3.0\"}}";

        /// <summary>
        /// Single throws when no dependency or more than one matches the exact id, so each Find
        /// call also asserts that the package appears exactly once.
        /// </summary>
        private static ResolvedDependency Find(DependencyResolutionResult result, string name, string version)
            => result.Dependencies.Single(d => d.Id.Equals(new ResolvedDependencyId(name, version)));

        [Fact]
        public void NpmWritesALockAndReportsDirectChildAndDevelopmentPackages()
        {
            using var project = new TempProject().Write("package.json", Manifest);
            // A second copy of the same manifest in its own folder, so the run without dev
            // packages cannot read the lock or node_modules written by the first run.
            using var noDev = new TempProject().Write("package.json", Manifest);

            var result = TempProject.Single(Program.Resolve(project.Path, new ScanArguments()), "package.json");

            Assert.True(File.Exists(Path.Combine(project.Path, "package-lock.json")));
            Assert.Equal(DependencyResolverStatus.Success, result.DependencyResolverStatus);
            Assert.True(Find(result, "is-number", "7.0.0").IsDirect);
            Assert.True(Find(result, "is-odd", "3.0.1").IsDirect);
            // Children hold exact ids: is-odd's only child is is-number 6.0.0, not the direct
            // 7.0.0.
            Assert.Equal(new[] { new ResolvedDependencyId("is-number", "6.0.0") }, Find(result, "is-odd", "3.0.1").Children);
            Assert.True(Find(result, "left-pad", "1.3.0").IsDevelopment);

            // With IgnoreDevDependencies set, the status stays Success and left-pad is missing
            // from the list rather than being flagged.
            var withoutDev = TempProject.Single(Program.Resolve(noDev.Path, new ScanArguments { IgnoreDevDependencies = true }), "package.json");
            Assert.Equal(DependencyResolverStatus.Success, withoutDev.DependencyResolverStatus);
            Assert.DoesNotContain(withoutDev.Dependencies, d => d.Id.Name == "left-pad");
        }

        [Fact]
        public void NpmReadsTheInstalledTreeWhenItsSettingsWriteNoLock()
        {
            // The package-lock=false setting in .npmrc stops npm from writing package-lock.json.
            // The resolver then has to read the installed node_modules tree, as the three asserts
            // below show.
            using var project = new TempProject()
                .Write(".npmrc", "package-lock=false\n")
                .Write("package.json", "{\"name\":\"app\",\"version\":\"1.0.0\",\"dependencies\":{\"is-odd\":\"3.0.1\"}}");

            var result = TempProject.Single(Program.Resolve(project.Path, new ScanArguments()), "package.json");

            Assert.True(Directory.Exists(Path.Combine(project.Path, "node_modules")));
            Assert.False(File.Exists(Path.Combine(project.Path, "package-lock.json")));
            Assert.Equal(DependencyResolverStatus.Success, result.DependencyResolverStatus);
            Assert.True(Find(result, "is-odd", "3.0.1").IsDirect);
            Assert.Equal(new[] { new ResolvedDependencyId("is-number", "6.0.0") }, Find(result, "is-odd", "3.0.1").Children);
        }

        [Fact]
        public void HoistedLernaRootIsBootstrappedAndNestedPackagesAreIgnored()
        {
            using var project = new TempProject()
                .Write("web/lerna.json", "{\"packages\":[\"packages/*\"],\"version\":\"1.0.0\"}")
                .Write("web/package.json", "{\"name\":\"root\",\"private\":true}")
                .Write("web/packages/a/package.json", "{\"name\":\"a\",\"version\":\"1.0.0\"}")
                .Write("web/packages/b/package.json", "{\"name\":\"b\",\"version\":\"1.0.0\",\"dependencies\":{\"a\":\"1.0.0\",\"is-number\":\"7.0.0\"}}")
                .Write("web2/package.json", "{\"name\":\"web2\",\"version\":\"1.0.0\"}");

            var results = Program.Resolve(project.Path, new ScanArguments { ShouldUseHoistFlagWhenUseLerna = true });

            var root = TempProject.Single(results, "web/package.json");
            Assert.Equal(DependencyResolverStatus.Success, root.DependencyResolverStatus);
            Assert.Contains(root.Dependencies, d => d.Id.Equals(new ResolvedDependencyId("is-number", "7.0.0")));
            Assert.Equal(DependencyResolverStatus.IgnoredConfiguration, TempProject.Single(results, "web/packages/a/package.json").DependencyResolverStatus);
            Assert.Equal(DependencyResolverStatus.IgnoredConfiguration, TempProject.Single(results, "web/packages/b/package.json").DependencyResolverStatus);
            Assert.Equal(DependencyResolverStatus.Success, TempProject.Single(results, "web2/package.json").DependencyResolverStatus);
        }

        [Fact]
        public void YarnInstallsForAYarnrcAndMarksTheLockItWroteFromPackageJson()
        {
            // An empty .yarnrc is enough to make the manifest resolve with yarn. Yarn results
            // report Ok, where npm results report Success.
            using var project = new TempProject().Write("package.json", Manifest).Write(".yarnrc", "");

            var installed = TempProject.Single(Program.Resolve(project.Path, new ScanArguments()), "package.json");

            Assert.Equal(DependencyResolverStatus.Ok, installed.DependencyResolverStatus);
            Assert.True(Find(installed, "is-odd", "3.0.1").IsDirect);

            // Read the lock yarn wrote as a checkout would hold it: without node_modules.
            Directory.Delete(Path.Combine(project.Path, "node_modules"), true);
            // The second run resolves the yarn.lock written by the install. The lock itself keeps
            // no dev marking, yet left-pad comes back as direct and dev, and is-number 6.0.0 as
            // transitive, so these flags are taken from package.json.
            var locked = TempProject.Single(Program.Resolve(project.Path, new ScanArguments()), "yarn.lock");

            Assert.Equal(DependencyResolverStatus.Ok, locked.DependencyResolverStatus);
            Assert.False(Find(locked, "is-odd", "3.0.1").IsDevelopment);
            Assert.True(Find(locked, "is-odd", "3.0.1").IsDirect);
            Assert.False(Find(locked, "is-number", "6.0.0").IsDirect);
            Assert.True(Find(locked, "left-pad", "1.3.0").IsDirect);
            Assert.True(Find(locked, "left-pad", "1.3.0").IsDevelopment);
        }

        [Fact]
        public void AnUnknownPackageFailsOnlyItsOwnManifest()
        {
            // The bad manifest names a package no registry has. Its failure must not stop
            // good/package.json, resolved in the same run, from succeeding.
            using var project = new TempProject()
                .Write("bad/package.json", "{\"dependencies\":{\"peldera-no-such-package-x9q\":\"1.0.0\"}}")
                .Write("good/package.json", "{\"dependencies\":{\"left-pad\":\"1.3.0\"}}");

            var results = Program.Resolve(project.Path, new ScanArguments());

            Assert.Equal(DependencyResolverStatus.Failure, TempProject.Single(results, "bad/package.json").DependencyResolverStatus);
            var good = TempProject.Single(results, "good/package.json");
            Assert.Equal(DependencyResolverStatus.Success, good.DependencyResolverStatus);
            Assert.True(Find(good, "left-pad", "1.3.0").IsDirect);
        }

        [Fact]
        public void YarnLockParserReadsMultiRangeScopedHeadersAndOptionalDependencies()
        {
            // A single entry whose header joins two quoted scoped ranges with a comma. The key
            // keeps both ranges, unquoted and without the trailing colon. dependencies and
            // optionalDependencies are merged into AllDependencies, in that order, as name@range.
            using var project = new TempProject().Write("yarn.lock",
                "# generated\n# yarn lockfile v1\n\n\n\"@scope/pkg@^1.0.0\", \"@scope/pkg@^1.1.0\":\n  version \"1.2.0\"\n" +
                "  dependencies:\n    dep \"^2.0.0\"\n  optionalDependencies:\n    \"@scope/opt\" \"^3.0.0\"\n");

            var entry = YarnLockParser.ParseFile(Path.Combine(project.Path, "yarn.lock")).Single();

            Assert.Equal("@scope/pkg@^1.0.0, @scope/pkg@^1.1.0", entry.Key);
            Assert.Equal("1.2.0", entry.Value.Version);
            Assert.Equal(new[] { "dep@^2.0.0", "@scope/opt@^3.0.0" }, entry.Value.AllDependencies);
        }

        [Fact]
        public void NpmResolverIgnoresPackageJsonBesideAYarnLockWithoutPackageLock()
        {
            // An empty yarn.lock beside package.json and no package-lock.json: the npm resolver
            // reports ScanIgnoredFile for this manifest.
            using var project = new TempProject().Write("package.json", "{}").Write("yarn.lock", "");

            var result = new NpmDependencyResolver(null, new ScanArguments(), null, null)
                .ResolveDependencies(project.Path, "package.json", new NpmResolveOptions(false, false, false), new ScanMetadataCollectionScope("test"));

            Assert.Equal(DependencyResolverStatus.ScanIgnoredFile, result.DependencyResolverStatus);
        }
    }
}
