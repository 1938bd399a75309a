/*
 * Tests the Bower resolver end to end through Program.Resolve on temporary project folders, and
 * tests the parsing of single Bower tree lines into rows.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Peldera.SourceResolver.Tests
{
    public sealed class BowerTests
    {
        [Fact]
        public void LocalFolderPackagesResolveAsATree()
        {
            // The packages sit beside the scanned folder app, so their bower.json files are not scanned.
            using var project = new TempProject().CopyData("bower");

            var result = TempProject.Single(Program.Resolve(Path.Combine(project.Path, "app"), new ScanArguments()), "bower.json");

            Assert.Equal(DependencyResolverStatus.Success, result.DependencyResolverStatus);
            var dependencies = result.Dependencies.ToDictionary(d => d.Id.Name);
            Assert.Equal(new[] { "pkg-a", "pkg-b", "pkg-c" }, dependencies.Keys.OrderBy(k => k));
            // pkg-a and pkg-b are direct, while pkg-c is reached only through pkg-a, whose sole
            // child it is at version 3.0.0.
            Assert.True(dependencies["pkg-a"].IsDirect && dependencies["pkg-b"].IsDirect);
            Assert.False(dependencies["pkg-c"].IsDirect);
            Assert.Equal(new ResolvedDependencyId("pkg-c", "3.0.0"), dependencies["pkg-a"].Children.Single());
        }

        [Fact]
        public void MissingFolderFailsOnlyItsManifest()
        {
            using var project = new TempProject()
                .Write("bad/bower.json", "{\"name\":\"bad\",\"dependencies\":{\"nope\":\"../nope\"}}")
                .Write("ok/bower.json", "{\"name\":\"ok\"}");

            var results = Program.Resolve(project.Path, new ScanArguments());

            // One failing manifest must not stop the scan: the bad manifest reports Failure while
            // its sibling still succeeds.
            Assert.Equal(DependencyResolverStatus.Failure, TempProject.Single(results, "bad/bower.json").DependencyResolverStatus);
            Assert.Equal(DependencyResolverStatus.Success, TempProject.Single(results, "ok/bower.json").DependencyResolverStatus);
        }

        [Fact]
        public void RowSkipsProjectAndNotInstalledLinesAndKeepsExtraneous()
        {
            // The tree prefix sets the depth (one nesting level here), '#' splits the name from
            // the version, and a trailing extraneous marker still yields a row.
            var row = BowerTextTreeRow.Parse("│ └── pkg-c#3.0.0 extraneous");

            Assert.Equal((1, "pkg-c", "3.0.0"), (row.Depth, row.Name, row.Version));
            Assert.Equal(0, BowerTextTreeRow.Parse("├─┬ pkg-a#1.0.0").Depth);
            // A project header line and a not-installed package both parse to null, so neither
            // adds a dependency.
            Assert.Null(BowerTextTreeRow.Parse("app /tmp/app"));
            Assert.Null(BowerTextTreeRow.Parse("└── pkg-b not installed"));
        }
    }
}
