/*
 * Checks Gradle resolution of a multi-module build read from its root, which build files are
 * skipped, how a missing package is reported, and how single rows of Gradle's text dependency tree
 * are parsed. The end-to-end tests run Program.Resolve on temporary projects. The last test feeds
 * GradleTextTreeRow.Parse lines in the tree's own format and checks the depth, name, version and
 * flags it reads.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Peldera.SourceResolver.Tests
{
    public sealed class GradleTests
    {
        [Fact]
        public void RootAndSettingsModulesResolveWithoutProjectRows()
        {
            using var project = new TempProject().CopyData("gradle");

            var results = Program.Resolve(project.Path, new ScanArguments());
            var root = TempProject.Single(results, "build.gradle");

            // lib/build.gradle lies under the root folder, so it is not resolved on its own; its
            // packages appear in the root result instead.
            Assert.Equal(DependencyResolverStatus.IgnoredConfiguration, TempProject.Single(results, "lib/build.gradle").DependencyResolverStatus);
            Assert.Equal(DependencyResolverStatus.CommandExecutionSucceeded, root.DependencyResolverStatus);
            // The chain is alpha 1.0 → beta 1.0 → gamma 2.0, each with exactly one child, and all
            // three names must be present.
            var dependencies = root.Dependencies.ToDictionary(d => d.Id.Name);
            Assert.Equal(new[] { "g:alpha", "g:beta", "g:gamma" }, dependencies.Keys.OrderBy(k => k));
            Assert.True(dependencies["g:alpha"].IsDirect);
            Assert.Equal(new ResolvedDependencyId("g:beta", "1.0"), dependencies["g:alpha"].Children.Single());
            Assert.Equal(new ResolvedDependencyId("g:gamma", "2.0"), dependencies["g:beta"].Children.Single());
            // Direct only through the module lib, since the root lists it under `project :lib`.
            Assert.True(dependencies["g:gamma"].IsDirect);
        }

        [Fact]
        public void OnlyBuildFilesInsideTheRootFolderAreIgnored()
        {
            // app/lib/build.gradle lies inside app, which has its own build file, so only that
            // file is ignored. app2 begins with the same letters as app but is a separate folder,
            // so it keeps its own configuration.
            var configuration = new GradleResolveOptionsAnalyzer()
                .GenerateResolveOptions(new[] { "app/build.gradle", "app/lib/build.gradle", "app2/build.gradle" }, Path.GetTempPath(), new ScanArguments());

            Assert.Equal(new[] { "app/lib/build.gradle" }, configuration.IgnoreFiles);
            Assert.Equal(new[] { "app/build.gradle", "app2/build.gradle" }, configuration.FileResolveConfigurations.Keys.OrderBy(k => k));
        }

        [Fact]
        public void MissingPackageIsLeftOutWithWarnings()
        {
            // The build reads from the copied local repo folder; g:gamma is expected to resolve
            // from it and g:nope is not.
            using var project = new TempProject().CopyData("gradle/repo", "repo").Write("build.gradle",
                "apply plugin: 'java'\nrepositories { maven { url uri('repo') } }\n" +
                "dependencies { implementation 'g:gamma:1.0'\n implementation 'g:nope:1.0' }\n");

            var result = TempProject.Single(Program.Resolve(project.Path, new ScanArguments()), "build.gradle");

            // One package that cannot be found downgrades the run to success with warnings rather
            // than a failure, and only the found package is reported.
            Assert.Equal(DependencyResolverStatus.CommandExecutionSucceededWithWarnings, result.DependencyResolverStatus);
            Assert.Equal("g:gamma", result.Dependencies.Single().Id.Name);
        }

        [Fact]
        public void RowReadsResolvedVersionsAndMarksFailedAndProjectRows()
        {
            // A single "|    " prefix before the branch gives depth 1. After "->" the resolved
            // version 2.0 is kept in place of 1.0, and the trailing "(*)" does not count as a
            // failure.
            var resolved = GradleTextTreeRow.Parse("|    \\--- g:a:1.0 -> 2.0 (*)");
            var failed = GradleTextTreeRow.Parse("+--- g:b:1.0 FAILED");

            Assert.Equal((1, "g:a", "2.0", false), (resolved.Depth, resolved.Name, resolved.Version, resolved.IsFailed));
            Assert.True(failed.IsFailed);
            Assert.True(GradleTextTreeRow.Parse("\\--- project :lib").IsProject);
            // Rows ending in "(n)" and configuration header lines parse to null, so a caller must
            // skip null rows.
            Assert.Null(GradleTextTreeRow.Parse("+--- g:c:1.0 (n)"));
            Assert.Null(GradleTextTreeRow.Parse("runtimeClasspath - Runtime classpath of source set 'main'."));
        }
    }
}
