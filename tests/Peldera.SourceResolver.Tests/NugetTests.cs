/*
 * Tests NuGet resolution of SDK-style projects end to end, how nuget.config files decide where
 * restored packages go, a restore with a package that cannot be found, and two resolvers given
 * fixed input. Csproj, Package and Config build the XML the tests write. FakeNugetService hands
 * NugetDependencyResolver a prepared lock file, so merging across target frameworks is checked
 * apart from any restore.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Peldera.Infra;
using Peldera.SourceResolver.Pipeline.Common.Diagnostics;
using Xunit;

namespace Peldera.SourceResolver.Tests
{
    public sealed class NugetTests
    {
        /// <summary>
        /// Builds a project targeting net10.0 with all the given items in one ItemGroup.
        /// </summary>
        private static string Csproj(string items) =>
            $"<Project Sdk=\"Microsoft.NET.Sdk\"><PropertyGroup><TargetFramework>net10.0</TargetFramework></PropertyGroup><ItemGroup>{items}</ItemGroup></Project>";

        /// <summary>
        /// Builds a PackageReference with a fixed version, so restores are repeatable.
        /// </summary>
        private static string Package(string name, string version) => $"<PackageReference Include=\"{name}\" Version=\"{version}\" />";

        // Names a local folder source only: a config given with --configfile replaces the user's sources.
        private static string Config(string packagesFolder) =>
            $"<configuration><config><add key=\"globalPackagesFolder\" value=\"{packagesFolder}\" /></config>" +
            "<packageSources><add key=\"local\" value=\"/opt/nuget/packages\" /></packageSources></configuration>";

        [Fact]
        public void AppListsPackagesAndItsProjectReferenceAsDirect()
        {
            using var project = new TempProject()
                .Write("app/App.csproj", Csproj(Package("Newtonsoft.Json", "13.0.1") + "<ProjectReference Include=\"../lib/Lib.csproj\" />"))
                .Write("lib/Lib.csproj", Csproj(Package("Newtonsoft.Json", "13.0.1")));

            var results = Program.Resolve(project.Path, new ScanArguments());

            var app = TempProject.Single(results, "app/App.csproj");
            Assert.Equal(DependencyResolverStatus.Success, app.DependencyResolverStatus);
            // App.csproj references Newtonsoft.Json itself, yet the package is expected as not
            // direct. The project Lib is direct instead, with Newtonsoft.Json as its one child.
            Assert.False(app.Dependencies.Single(d => d.Id.Equals(new ResolvedDependencyId("Newtonsoft.Json", "13.0.1"))).IsDirect);
            var lib = app.Dependencies.Single(d => d.Id.Name == "Lib");
            Assert.True(lib.IsDirect);
            Assert.Equal("Newtonsoft.Json", lib.Children.Single().Name);
            // Lib.csproj is also resolved as a manifest of its own.
            Assert.Equal(DependencyResolverStatus.Success, TempProject.Single(results, "lib/Lib.csproj").DependencyResolverStatus);
        }

        [Fact]
        public void ScanConfigurationAndTreeConfigDecideWherePackagesLand()
        {
            // The scan-level config's relative path starts from .cxsca.configurations, so
            // scan-packages ends up at the project root. sub/b has its own nuget.config beside
            // B.csproj. A and C have no config in their own folder.
            using var project = new TempProject()
                .Write(".cxsca.configurations/nuget.config", Config("../scan-packages"))
                .Write("a/A.csproj", Csproj(Package("Newtonsoft.Json", "13.0.3")))
                .Write("sub/nuget.config", Config("tree-packages"))
                .Write("sub/b/nuget.config", Config("near-packages"))
                .Write("sub/b/B.csproj", Csproj(Package("Newtonsoft.Json", "13.0.3")))
                .Write("sub2/C.csproj", Csproj(Package("xunit.abstractions", "2.0.3")));

            var results = Program.Resolve(project.Path, new ScanArguments());

            Assert.All(results, r => Assert.Equal(DependencyResolverStatus.Success, r.DependencyResolverStatus));
            // Global packages folders store ids in lower case, hence newtonsoft.json. Packages for
            // A and C land in the scan folder, and B's land in sub/b/near-packages.
            Assert.True(Directory.Exists(Path.Combine(project.Path, "scan-packages/newtonsoft.json/13.0.3")));
            Assert.True(Directory.Exists(Path.Combine(project.Path, "scan-packages/xunit.abstractions/2.0.3")));
            Assert.True(Directory.Exists(Path.Combine(project.Path, "sub/b/near-packages/newtonsoft.json/13.0.3")));
        }

        [Fact]
        public void MissingPackageGivesThePartialRestore()
        {
            // No configured source has this package, yet the result is Success with an empty
            // dependency list rather than a failure.
            using var project = new TempProject().Write("App.csproj", Csproj(Package("Peldera.No.Such.Package", "1.0.0")));

            var result = TempProject.Single(Program.Resolve(project.Path, new ScanArguments()), "App.csproj");

            Assert.Equal(DependencyResolverStatus.Success, result.DependencyResolverStatus);
            Assert.Empty(result.Dependencies);
        }

        [Fact]
        public void FrameworksShareEntriesAndUnknownChildrenAreNotLinked()
        {
            // Local helper that makes a package entry at version 1.0 whose dependencies map each
            // child name to 1.0.
            ProjectLockFileDependency Entry(params string[] children) => new ProjectLockFileDependency
            {
                Type = NugetDependencyType.Package, Version = "1.0", Dependencies = children.ToDictionary(c => c, c => "1.0")
            };
            // net8.0 has A → B with an entry for B. net10.0 has A → C but no entry for C. After
            // merging, only A and B are reported, each once, and A's only child is B because C
            // never appears as an entry.
            var lockFile = new ProjectLockFile
            {
                TargetFrameWorks = new Dictionary<string, Dictionary<string, ProjectLockFileDependency>>
                {
                    ["net8.0"] = new() { ["A"] = Entry("B"), ["B"] = Entry() },
                    ["net10.0"] = new() { ["A"] = Entry("C") }
                }
            };

            // The service ignores the path and scope, and the options argument is null here.
            var result = new NugetDependencyResolver(new FakeNugetService(lockFile))
                .ResolveDependencies("/tmp", "App.csproj", null, new ScanMetadataCollectionScope("test"));

            Assert.Equal(new[] { "A", "B" }, result.Dependencies.Select(d => d.Id.Name).OrderBy(n => n));
            Assert.Equal("B", result.Dependencies.Single(d => d.Id.Name == "A").Children.Single().Name);
        }

        [Fact]
        public void PackagesConfigWithoutPackagesIsAnError()
        {
            // An empty packages element lists nothing, which the legacy resolver reports as Error.
            using var project = new TempProject().Write("packages.config", "<packages />");

            var result = new NugetLegacyDependencyResolver()
                .ResolveDependencies(project.Path, "packages.config", null, new ScanMetadataCollectionScope("test"));

            Assert.Equal(DependencyResolverStatus.Error, result.DependencyResolverStatus);
        }

        private sealed class FakeNugetService : INugetService
        {
            private readonly ProjectLockFile _lockFile;

            public FakeNugetService(ProjectLockFile lockFile) => _lockFile = lockFile;

            public bool IsInstalled() => true;

            /// <summary>
            /// Returns the same lock file for every call, whatever path, scope or config file is
            /// passed.
            /// </summary>
            public Maybe<ProjectLockFile> ResolveDependencies(string csprojPath, IScanMetadataCollectionScope scope, string configFilePath) => Maybe<ProjectLockFile>.Set(_lockFile);
        }
    }
}
