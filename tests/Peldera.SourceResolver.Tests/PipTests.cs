/*
 * Tests pip resolution: requirements installed into a temporary virtual environment and read as a
 * tree, a dotted name served from a local wheel, a mapped Python version that is not installed, a
 * partial install, the mapping from folders to Python versions, and the requirements parser. Tests
 * that change PIP_* variables restore the earlier values in finally blocks. Environment variables
 * are process-wide, so a value left behind would reach later tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Peldera.SourceResolver.Pip;
using Xunit;

namespace Peldera.SourceResolver.Tests
{
    public sealed class PipTests
    {
        [Fact]
        public void RequirementsResolveIntoATreeInAnEnvironmentRemovedAfterwards()
        {
            // Snapshot of the pip-venv-* folders in the temp directory. An identical list after
            // the run shows the environment the run created was removed.
            var environments = Environments();
            using var project = new TempProject().Write("requirements.txt", "requests\nJinja2\n");

            var result = TempProject.Single(Program.Resolve(project.Path, new ScanArguments()), "requirements.txt");

            Assert.Equal(DependencyResolverStatus.Success, result.DependencyResolverStatus);
            var dependencies = result.Dependencies.ToDictionary(d => d.Id.Name);
            Assert.True(dependencies["requests"].IsDirect);
            // The requirement is written as Jinja2 but comes back under the normalized name
            // jinja2.
            Assert.True(dependencies["jinja2"].IsDirect);
            // Children are compared by name only, after sorting, so their versions and order do
            // not matter.
            Assert.Equal(new[] { "certifi", "charset-normalizer", "idna", "urllib3" }, dependencies["requests"].Children.Select(c => c.Name).OrderBy(n => n));
            Assert.Equal(new[] { "markupsafe" }, dependencies["jinja2"].Children.Select(c => c.Name));
            Assert.Equal(environments, Environments());
        }

        [Fact]
        public void ARequirementWithADotInItsNameIsFoundInTheTree()
        {
            using var wheels = new TempProject();
            // Builds a minimal wheel by hand: METADATA, WHEEL and an empty RECORD inside the
            // dist-info folder. The file name's tags match the Tag line.
            using (var wheel = ZipFile.Open(Path.Combine(wheels.Path, "demo.dotted-1.0-py3-none-any.whl"), ZipArchiveMode.Create))
            {
                foreach (var (file, text) in new[] { ("METADATA", "Metadata-Version: 2.1\nName: demo.dotted\nVersion: 1.0\n"), ("WHEEL", "Wheel-Version: 1.0\nRoot-Is-Purelib: true\nTag: py3-none-any\n"), ("RECORD", "") })
                {
                    using var writer = new StreamWriter(wheel.CreateEntry("demo.dotted-1.0.dist-info/" + file).Open());
                    writer.Write(text);
                }
            }

            using var project = new TempProject().Write("requirements.txt", "demo.dotted\n");
            // Saves the current values first. GetEnvironmentVariable gives null for an unset name,
            // and setting null in the finally block removes the variable again.
            var saved = new[] { "PIP_FIND_LINKS", "PIP_NO_INDEX" }.ToDictionary(name => name, Environment.GetEnvironmentVariable);
            // PIP_FIND_LINKS points pip at the wheel folder and PIP_NO_INDEX turns off the package
            // index, so demo.dotted can only come from the local wheel.
            Environment.SetEnvironmentVariable("PIP_FIND_LINKS", wheels.Path);
            Environment.SetEnvironmentVariable("PIP_NO_INDEX", "1");
            try
            {
                var result = TempProject.Single(Program.Resolve(project.Path, new ScanArguments()), "requirements.txt");

                Assert.Equal(DependencyResolverStatus.Success, result.DependencyResolverStatus);
                // The id uses the normalized name demo-dotted, with the dot turned into a hyphen,
                // and the package must be direct.
                Assert.True(result.Dependencies.Single(d => d.Id.Equals(new ResolvedDependencyId("demo-dotted", "1.0"))).IsDirect);
            }
            finally
            {
                foreach (var (name, value) in saved)
                {
                    Environment.SetEnvironmentVariable(name, value);
                }
            }
        }

        [Fact]
        public void MappedPython2IsNotInstalledSoTheManifestFails()
        {
            using var project = new TempProject().Write("requirements.txt", "requests\n");
            // The key "." maps the root folder, where requirements.txt lies, to Python 2. With
            // Python 2 not installed, the manifest fails and no dependencies are reported.
            var arguments = new ScanArguments { ProjectRelativePathsToPythonVersionsMapping = new Dictionary<string, PythonVersion> { ["."] = PythonVersion.Python2 } };

            var result = TempProject.Single(Program.Resolve(project.Path, arguments), "requirements.txt");

            Assert.Equal(DependencyResolverStatus.Failure, result.DependencyResolverStatus);
            Assert.Empty(result.Dependencies);
        }

        [Fact]
        public void AMissingPackageGivesPartialSuccessWithTheInstalledPackages()
        {
            var noIndex = Environment.GetEnvironmentVariable("PIP_NO_INDEX");
            // With the index turned off, not-a-real-package cannot be found. requests and its
            // dependency idna are still reported, so the status is PartialSuccess rather than
            // Failure.
            Environment.SetEnvironmentVariable("PIP_NO_INDEX", "1");
            try
            {
                using var project = new TempProject().Write("requirements.txt", "requests\nnot-a-real-package==1.0\n");

                var result = TempProject.Single(Program.Resolve(project.Path, new ScanArguments()), "requirements.txt");

                Assert.Equal(DependencyResolverStatus.PartialSuccess, result.DependencyResolverStatus);
                Assert.True(result.Dependencies.Single(d => d.Id.Name == "requests").IsDirect);
                Assert.Contains(result.Dependencies, d => d.Id.Name == "idna");
            }
            finally
            {
                Environment.SetEnvironmentVariable("PIP_NO_INDEX", noIndex);
            }
        }

        [Fact]
        public void MappingPrefersAnExactFolderThenTheNearestWildcardThenTheRootWildcard()
        {
            var arguments = new ScanArguments
            {
                ProjectRelativePathsToPythonVersionsMapping = new Dictionary<string, PythonVersion>
                {
                    ["a"] = PythonVersion.Python3, ["a/*"] = PythonVersion.Python2, ["*"] = PythonVersion.Python3
                }
            };

            var files = new PipResolveOptionsAnalyzer().GenerateResolveOptions(new[] { "a/requirements.txt", "a/b/c/requirements.txt", "x/requirements.txt" }, ".", arguments).FileResolveConfigurations;

            // Each file gets a single version in its priority list.
            IEnumerable<PythonVersion> Versions(string file) => ((PipResolveOptions)files[file].ResolveOptions).VersionsByPriority;
            Assert.Equal(new[] { PythonVersion.Python3 }, Versions("a/requirements.txt"));
            Assert.Equal(new[] { PythonVersion.Python2 }, Versions("a/b/c/requirements.txt"));
            Assert.Equal(new[] { PythonVersion.Python3 }, Versions("x/requirements.txt"));
        }

        [Fact]
        public void RequirementsParserGivesBareNormalizedNames()
        {
            // Comments, blank lines, -r includes and option lines give no names. Inline comments,
            // extras, version specifiers and markers are dropped. Names are lower-cased with each
            // run of ".", "_" or "-" turned into one "-", as in typing__extensions becoming
            // typing-extensions.
            using var project = new TempProject().Write("requirements.txt",
                "# tools\n\n-r other.txt\n--index-url http://example.invalid/simple\nJinja2>=3.0  # templates\n" +
                "requests[socks]==2.34.2 ; python_version >= \"3.8\"\nZope.Interface~=5.0\ntyping__extensions\n");

            var names = RequirementsParser.GetPackageNames(Path.Combine(project.Path, "requirements.txt"));

            Assert.Equal(new[] { "jinja2", "requests", "zope-interface", "typing-extensions" }, names);
        }

        /// <summary>
        /// Lists the folders in the system temp directory whose names start with pip-venv-.
        /// </summary>
        private static string[] Environments() => Directory.GetDirectories(Path.GetTempPath(), "pip-venv-*");
    }
}
