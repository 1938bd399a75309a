/*
 * Tests the resolver's command-line entry, packages.config reading, scan file patterns, the
 * contextual payload pipeline and text tree parsing, driving those types directly. The file-based
 * test builds its input in a TempProject scratch directory and picks the single result whose
 * PackageManagerFile matches the file it wrote. The test that swaps Console.Out restores it in a
 * finally block, because that writer is shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Peldera.SourceResolver.Pipeline.Common;
using Xunit;

namespace Peldera.SourceResolver.Tests
{
    public sealed class StartTests
    {
        [Fact]
        public void StartWithoutDirectoryExitsWithUsage()
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                // With no arguments Main must return exit code 2 and print usage text that names
                // the *.csproj pattern.
                Assert.Equal(2, Program.Main(Array.Empty<string>()));
            }
            finally
            {
                // Runs even when the exit-code assertion throws, so Console.Out is never left
                // pointing at the StringWriter.
                Console.SetOut(console);
            }

            Assert.Contains("*.csproj", output.ToString());
        }

        [Fact]
        public void PackagesConfigListsDirectPackagesWithDevelopmentFlag()
        {
            using var project = new TempProject().Write("packages.config",
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<packages>\n" +
                "  <package id=\"Newtonsoft.Json\" version=\"13.0.1\" targetFramework=\"net48\" />\n" +
                "  <package id=\"StyleCop.Analyzers\" version=\"1.1.118\" targetFramework=\"net48\" developmentDependency=\"true\" />\n" +
                "</packages>\n");
            var config = Path.Combine(project.Path, "packages.config");
            // Made immutable, so that opening it for writing fails even for root.
            Process.Start("chattr", $"+i {config}").WaitForExit();

            DependencyResolutionResult result;
            try
            {
                // Single fails the test if the scan produced no result or several results for
                // packages.config.
                result = TempProject.Single(Program.Resolve(project.Path, new ScanArguments()), "packages.config");
            }
            finally
            {
                // Cleared before any assertion can throw, so Dispose can still delete the
                // directory; an immutable file cannot be removed.
                Process.Start("chattr", $"-i {config}").WaitForExit();
            }

            Assert.Equal(DependencyResolverStatus.Ok, result.DependencyResolverStatus);
            // Both packages are listed in packages.config itself, so both count as direct; only
            // the one with developmentDependency="true" is flagged as development.
            Assert.All(result.Dependencies, d => Assert.True(d.IsDirect));
            Assert.False(result.Dependencies.Single(d => d.Id.Name == "Newtonsoft.Json").IsDevelopment);
            Assert.True(result.Dependencies.Single(d => d.Id.Equals(new ResolvedDependencyId("StyleCop.Analyzers", "1.1.118"))).IsDevelopment);
        }

        [Fact]
        public void ScanFilePatternMatchesTheFileNameOfAPath()
        {
            // Two patterns separated by a comma and space, each compared with only the last path
            // segment.
            var pattern = new ScanFilePattern("package.json, *.csproj");

            Assert.True(pattern.IsMatchingAnyPattern("package.json"));
            // Matching ignores letter case and any leading directory.
            Assert.True(pattern.IsMatchingAnyPattern("app/Package.JSON"));
            Assert.True(pattern.IsMatchingAnyPattern("a/b.csproj"));
            // Fails because the file name here is readme.md; a directory name that matches does
            // not count.
            Assert.False(pattern.IsMatchingAnyPattern("package.json/readme.md"));
            // The whole file name must match, so the extra .user suffix is rejected.
            Assert.False(pattern.IsMatchingAnyPattern("a/b.csproj.user"));
        }

        [Fact]
        public void PayloadTurnsAThrownExceptionIntoItsErrorAndSkipsEmptyPayloads()
        {
            var failure = new InvalidOperationException("step failed");
            var payload = ContextualPayload<int, string>.FromValue(1, "context")
                .Process<int>((value, context) => throw failure);

            ScanPipelineException handled = null;
            // HandleError returns true when it called the handler, and the thrown exception
            // arrives wrapped in a ScanPipelineException rather than as itself.
            Assert.True(payload.HandleError((error, context) => handled = error));
            Assert.Same(failure, handled.InnerException);

            var called = false;
            var empty = ContextualPayload<int, string>.Empty("context")
                .Process((value, context) => { called = true; return OptionalValue.AsOptional(value); }, ProcessOptions.IgnoreEmpty);
            Assert.False(called);
            Assert.False(empty.HasValue);
            // An empty payload carries no error, so HandleError returns false without calling the
            // handler.
            Assert.False(empty.HandleError((error, context) => { }));
        }

        [Fact]
        public void TextTreeLinksRowsToTheNearestShallowerRowAndMergesRepeats()
        {
            var rows = new List<Row>
            {
                new Row(0, "a", "1"),
                new Row(1, "b", "1"),
                new Row(2, "c", "1"),
                new Row(1, "d", "1"),
                new Row(0, "b", "1"),
                new Row(1, "e", "1"),
            };

            // Trace: a at depth 0 takes b and d at depth 1; c at depth 2 attaches to the b above
            // it; the second b at depth 0 merges with the first and gains e. Five names result, b
            // is direct from its depth-0 rows, c appears only nested.
            var dependencies = TextTreeDependencyResolver<Row>.ResolveTreeDependencies(rows).ToDictionary(d => d.Id.Name);

            Assert.Equal(new[] { "a", "b", "c", "d", "e" }, dependencies.Keys.OrderBy(k => k));
            Assert.Equal(new[] { "b", "d" }, dependencies["a"].Children.Select(c => c.Name));
            Assert.Equal(new[] { "c", "e" }, dependencies["b"].Children.Select(c => c.Name));
            Assert.True(dependencies["b"].IsDirect);
            Assert.False(dependencies["c"].IsDirect);
        }

        /// <summary>
        /// Gives the resolver a concrete row type for its generic argument, adding nothing to
        /// TextTreeRow.
        /// </summary>
        private sealed class Row : TextTreeRow
        {
            public Row(int depth, string name, string version) : base(depth, name, version)
            {
            }
        }
    }
}
