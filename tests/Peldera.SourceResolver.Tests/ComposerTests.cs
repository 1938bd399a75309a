/*
 * Checks Composer resolution both through the full program and through the resolver alone. The
 * end-to-end tests call Program.Resolve on a temporary project and use TempProject.Single to pick
 * the result for one manifest. The last test gives ComposerDependencyResolver a service that
 * returns fixed results, so the resolver's handling of mismatched output is checked without a real
 * project.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Peldera.SourceResolver.Model.Internal;
using Peldera.SourceResolver.Pipeline.Common.Diagnostics;
using Xunit;

namespace Peldera.SourceResolver.Tests
{
    public sealed class ComposerTests
    {
        [Fact]
        public void ComposerJsonWithoutLockIsInstalledAndTheLeftLockResolvesTheSame()
        {
            using var project = new TempProject().CopyData("composer");

            var result = TempProject.Single(Program.Resolve(project.Path, new ScanArguments()), "composer.json");

            // The first run must leave composer.lock beside the manifest. The second Resolve then
            // reports that lock as its own file, and both results must pass the same
            // AssertResolved checks.
            Assert.True(File.Exists(Path.Combine(project.Path, "composer.lock")));
            AssertResolved(result);
            AssertResolved(TempProject.Single(Program.Resolve(project.Path, new ScanArguments()), "composer.lock"));
        }

        [Fact]
        public void RequirementNoRepositoryHasFailsTheManifest()
        {
            // Setting packagist to false turns off Composer's default repository, and no other
            // repository is listed, so acme/missing cannot be found anywhere.
            using var project = new TempProject().Write("composer.json",
                "{\"require\": {\"acme/missing\": \"^1.0\"}, \"repositories\": [{\"packagist\": false}]}");

            var result = TempProject.Single(Program.Resolve(project.Path, new ScanArguments()), "composer.json");

            // A requirement no repository offers fails the manifest as a whole: the status is
            // Failure and no partial dependency list is kept.
            Assert.Equal(DependencyResolverStatus.Failure, result.DependencyResolverStatus);
            Assert.Empty(result.Dependencies);
        }

        [Fact]
        public void TreeEntryMissingFromTheFullListIsAnErrorForTheFile()
        {
            // The service's tree names acme/alpha while both of its list results are empty, so the
            // tree entry has no match in the full list.
            var resolver = new ComposerDependencyResolver(new FakeComposerService());

            var result = resolver.ResolveDependencies(Path.GetTempPath(), "composer.json", new ResolveOptions(DependencyType.Composer), new ScanMetadataCollectionScope("test"));

            Assert.Equal(DependencyResolverStatus.Error, result.DependencyResolverStatus);
        }

        /// <summary>
        /// Used for both runs of the first test, so the result from composer.json and the result
        /// from the lock written from it must match: alpha is direct with beta 2.0.1 as its only
        /// child, beta is transitive and not dev, and gamma is a direct dev package.
        /// </summary>
        private static void AssertResolved(DependencyResolutionResult result)
        {
            Assert.Equal(DependencyResolverStatus.Success, result.DependencyResolverStatus);
            // ToDictionary throws on a repeated name, so this line also checks that each package
            // appears only once.
            var dependencies = result.Dependencies.ToDictionary(d => d.Id.Name);
            Assert.Equal(new[] { "acme/alpha", "acme/beta", "acme/gamma" }, dependencies.Keys.OrderBy(k => k));
            Assert.True(dependencies["acme/alpha"].IsDirect);
            Assert.Equal(new[] { new ResolvedDependencyId("acme/beta", "2.0.1") }, dependencies["acme/alpha"].Children);
            Assert.False(dependencies["acme/beta"].IsDirect);
            Assert.False(dependencies["acme/beta"].IsDevelopment);
            Assert.True(dependencies["acme/gamma"].IsDirect);
            Assert.True(dependencies["acme/gamma"].IsDevelopment);
        }

        /// <summary>
        /// IsInstalled always answers true, the tree always holds the single package acme/alpha
        /// 1.0.0, and both list calls return empty results for any directory.
        /// </summary>
        private sealed class FakeComposerService : IComposerService
        {
            public bool IsInstalled() => true;

            public ComposerTreeResult GenerateDependencyTree(string directory) =>
                new ComposerTreeResult { Dependencies = new List<ComposerDependency> { new ComposerDependency { Name = "acme/alpha", Version = "1.0.0" } } };

            public ComposerListResult GenerateAllDependencyList(string directory) => new ComposerListResult();

            public ComposerListResult GenerateProductionDependencyList(string directory) => new ComposerListResult();
        }
    }
}
