/*
 * Gives each test its own scratch directory in the system temp folder, filled from literal text or
 * from test data folders and removed on dispose. Tests in the assembly run one at a time, which
 * keeps StartTests' Console.Out swap from capturing other tests' output. Single picks the one
 * resolution result for a given package manager file name.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Peldera.SourceResolver.Tests
{
    /// <summary>
    /// A scratch directory for one test, deleted when disposed.
    /// </summary>
    public sealed class TempProject : IDisposable
    {
        public TempProject()
        {
            // CreateTempSubdirectory appends a random suffix to the prefix, so repeated runs get
            // separate directories.
            Path = Directory.CreateTempSubdirectory("resolver-test-").FullName;
        }

        public string Path { get; }

        public TempProject Write(string relativePath, string content)
        {
            var fullPath = System.IO.Path.Combine(Path, relativePath);
            // Creates missing parent folders, so relativePath may include subdirectories.
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(fullPath));
            File.WriteAllText(fullPath, content);
            // Returning this lets construction and several writes chain in one using declaration.
            return this;
        }

        /// <summary>
        /// Copies a folder of Data/ (copied beside the test assembly) into the project.
        /// </summary>
        public TempProject CopyData(string dataFolder, string relativeTarget = ".")
        {
            var source = System.IO.Path.Combine(AppContext.BaseDirectory, "Data", dataFolder);
            foreach (var file in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
            {
                // Keeps each file's position relative to the data folder, placed under
                // relativeTarget, which defaults to the project root.
                var target = System.IO.Path.Combine(Path, relativeTarget, System.IO.Path.GetRelativePath(source, file));
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
                // Overwrites files already present, so a later copy or write replaces earlier
                // content.
                File.Copy(file, target, true);
            }

            return this;
        }

        public static DependencyResolutionResult Single(System.Collections.Generic.IEnumerable<DependencyResolutionResult> results, string file)
        {
            // Throws unless exactly one result carries this file name, compared exactly as given.
            return results.Single(r => r.PackageManagerFile == file);
        }

        public void Dispose()
        {
            try
            {
                // Only IOException is swallowed, so a failed cleanup does not fail the test; other
                // exceptions still propagate.
                Directory.Delete(Path, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
