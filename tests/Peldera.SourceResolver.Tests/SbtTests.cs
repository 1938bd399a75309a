/*
 * Tests sbt resolution: end-to-end runs of build.sbt, turning a stored Ivy XML report into a tree,
 * and SbtDependencyResolver merging the reports an ISbtService returns. The constructor prepends a
 * stubs folder to PATH and Dispose puts back the saved value. xUnit builds and disposes a new
 * instance for each test, so PATH is set and reset around every single test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Peldera.SourceResolver.Model.Internal;
using Peldera.SourceResolver.Pipeline.Common.Diagnostics;
using Xunit;

namespace Peldera.SourceResolver.Tests
{
    /// <summary>
    /// sbt builds through the stubs/sbt stand-in, which each test puts first on PATH.
    /// </summary>
    public sealed class SbtTests : IDisposable
    {
        /// <summary>
        /// Ids print as group:name@version. The _2.12 suffix is part of the artifact name.
        /// </summary>
        private const string Core = "org.typelevel:cats-core_2.12@2.9.0";
        private const string Kernel = "org.typelevel:cats-kernel_2.12@2.9.0";
        /// <summary>
        /// Field initializers run before the constructor body, so this holds PATH as it was before
        /// any change and Dispose can restore it.
        /// </summary>
        private readonly string _path = Environment.GetEnvironmentVariable("PATH");

        public SbtTests()
        {
            // Walks up from the test output folder, one parent at a time, until a folder holding
            // stubs is found.
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(root.FullName, "stubs")))
            {
                root = root.Parent;
            }

            // Prepending means a program in stubs is found before any program of the same name
            // later on PATH.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(root.FullName, "stubs") + Path.PathSeparator + _path);
        }

        public void Dispose() => Environment.SetEnvironmentVariable("PATH", _path);

        [Fact]
        public void BuildListsItsLibraryDependenciesAsDirect()
        {
            using var project = new TempProject().Write("build.sbt",
                "organization := \"com.example\"\nname := \"app\"\nversion := \"1.0\"\nscalaVersion := \"2.12.18\"\n" +
                "libraryDependencies ++= Seq(\n  \"org.typelevel\" %% \"cats-core\" % \"2.9.0\",\n  \"com.example\" % \"alpha\" % \"1.0\"\n)\n");

            var result = Resolve(project);

            Assert.Equal(DependencyResolverStatus.Ok, result.DependencyResolverStatus);
            // %% appends the Scala binary version, so cats-core becomes cats-core_2.12 for
            // scalaVersion 2.12.18, while % keeps alpha as written. The result holds exactly these
            // two ids, both direct.
            Assert.Equal(new[] { "com.example:alpha@1.0", Core }, result.Dependencies.Select(d => d.Id.ToString()).OrderBy(id => id));
            Assert.All(result.Dependencies, d => Assert.True(d.IsDirect));
        }

        [Fact]
        public void BuildWithoutLibraryDependenciesIsOkAndEmpty()
        {
            // No libraryDependencies at all still gives Ok, just with an empty list.
            using var project = new TempProject().Write("build.sbt", "name := \"app\"\nscalaVersion := \"2.12.18\"\n");

            var result = Resolve(project);

            Assert.Equal(DependencyResolverStatus.Ok, result.DependencyResolverStatus);
            Assert.Empty(result.Dependencies);
        }

        [Fact]
        public void ReportListsRevisionsNeitherEvictedNorInErrorWithTheirOtherCallersAsParents()
        {
            // The stored report yields exactly three revisions, alpha among them at 1.1. cats-core
            // is direct with no parents, and cats-kernel is transitive with cats-core as its only
            // parent.
            var dependencies = ReadReport().ToResolvedDependenciesTree().ToDictionary(d => d.ResolvedDependency.Id.ToString());

            Assert.Equal(new[] { "com.example:alpha@1.1", Core, Kernel }, dependencies.Keys.OrderBy(id => id));
            Assert.True(dependencies[Core].ResolvedDependency.IsDirect);
            Assert.Empty(dependencies[Core].Parents);
            Assert.False(dependencies[Kernel].ResolvedDependency.IsDirect);
            Assert.Equal(Core, Assert.Single(dependencies[Kernel].Parents).ToString());
        }

        [Fact]
        public void ResolverMakesCalledModulesChildrenAndKeepsIdsOfTwoReportsOnce()
        {
            using var project = new TempProject();

            // Two copies of the same report: each id is kept once, so the count stays 3, and
            // cats-core's only child is cats-kernel.
            var result = new SbtDependencyResolver(new FakeSbtService(ReadReport(), ReadReport()))
                .ResolveDependencies(project.Path, "build.sbt", new ResolveOptions(DependencyType.Sbt), new ScanMetadataCollectionScope("test"));

            Assert.Equal(DependencyResolverStatus.Ok, result.DependencyResolverStatus);
            Assert.Equal(3, result.Dependencies.Count);
            Assert.Equal(Kernel, Assert.Single(result.Dependencies.Single(d => d.Id.ToString() == Core).Children).ToString());
        }

        private static DependencyResolutionResult Resolve(TempProject project)
        {
            return TempProject.Single(Program.Resolve(project.Path, new ScanArguments()), "build.sbt");
        }

        /// <summary>
        /// Deserializes Data/sbt/app-compile.xml from the test output folder into a new IvyReport
        /// on each call.
        /// </summary>
        private static IvyReport ReadReport()
        {
            using var stream = File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Data", "sbt", "app-compile.xml"));
            return (IvyReport)new XmlSerializer(typeof(IvyReport)).Deserialize(stream);
        }

        /// <summary>
        /// Answers installed for any directory and returns the reports it was given for any
        /// build.sbt path.
        /// </summary>
        private sealed class FakeSbtService : ISbtService
        {
            private readonly IvyReport[] _reports;

            public FakeSbtService(params IvyReport[] reports)
            {
                _reports = reports;
            }

            public bool IsInstalled(string directory) => true;

            public IEnumerable<IvyReport> ResolveDependencies(string buildSbtPath) => _reports;
        }
    }
}
