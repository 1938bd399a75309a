/*
 * Parses a yarn v1 lockfile into a dictionary from each block's header to its version, resolved
 * URL, integrity and child specifiers. ParseFile skips the first line and requires the second line
 * to be exactly the v1 marker. It then groups the remaining lines into blocks, which end at blank
 * lines or at any unindented line. ParsePackageString reads one block, and ParseDependencies
 * collects the four-space-indented child rows under a dependencies header.
 */
namespace Peldera.SourceResolver
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;

    public static class YarnLockParser
    {
        private const string YarnLockVersion = "# yarn lockfile v1";
        private const string PackageVersionChildPattern = "^    \"?(?<package>[^\"]*)\"? \"(?<version>.*)\"$";
        private const string PackageVersionChildReplacePattern = "${package}@${version}";

        public static Dictionary<string, YarnPackageLockDependency> ParseFile(string lockFilePath)
        {
            using (var reader = new StreamReader(lockFilePath))
            {
                // The first line is discarded unchecked. A file with zero or one line yields an
                // empty dictionary.
                var firstLine = reader.ReadLine();
                var packageVersionData = new Dictionary<string, YarnPackageLockDependency>();

                if (firstLine == null)
                {
                    return packageVersionData;
                }

                var line = reader.ReadLine();

                if (line == null)
                {
                    return packageVersionData;
                }

                // The comparison is exact, so trailing spaces or another marker on the second line
                // cause an exception.
                if (!line.Equals(YarnLockVersion))
                {
                    throw new System.Exception("yarn lockfile is in a non supported version: " + line);
                }

                var lockFileLinesInScope = new List<string>();

                while ((line = reader.ReadLine()) != null)
                {
                    // A blank line flushes the collected block. Consecutive blank lines do nothing
                    // because the list is already empty.
                    if (line == string.Empty)
                    {
                        if (lockFileLinesInScope.Count > 0)
                        {
                            ParsePackageString(lockFileLinesInScope, packageVersionData);
                        }

                        lockFileLinesInScope.Clear();
                        continue;
                    }

                    // An unindented line ends the current block and starts the next one.
                    if (lockFileLinesInScope.Count > 0 && !line.StartsWith(" "))
                    {
                        ParsePackageString(lockFileLinesInScope, packageVersionData);
                        lockFileLinesInScope.Clear();
                    }

                    lockFileLinesInScope.Add(line);
                }

                // Flushes the last block when the file does not end with a blank line.
                if (lockFileLinesInScope.Count > 0)
                {
                    ParsePackageString(lockFileLinesInScope, packageVersionData);
                }

                return packageVersionData;
            }
        }

        private static void ParsePackageString(
            IList<string> packageRows,
            IDictionary<string, YarnPackageLockDependency> dependencies
            )
        {
            var packageLockDependency = new YarnPackageLockDependency();
            // Quotes are removed and the trailing colon is trimmed. For example, `"a@^1.0.0",
            // "a@^1.1.0":` becomes `a@^1.0.0, a@^1.1.0`, which is the ", "-separated key format
            // the dependencies provider splits on.
            var packageVersionName = packageRows[0].Replace("\"", "").TrimEnd(':');

            for (var i = 1; i < packageRows.Count; i++)
            {
                var currentRow = packageRows[i];

                if (currentRow.StartsWith("  version"))
                {
                    // Field rows are two-space indented, and the value is the last space-separated
                    // token with its quotes trimmed.
                    packageLockDependency.Version = currentRow.Split(" ").Last().Trim('"');
                    continue;
                }

                if (currentRow.StartsWith("  resolved"))
                {
                    packageLockDependency.Resolved = currentRow.Split(" ").Last().Trim('"');
                    continue;
                }

                if (currentRow.StartsWith("  integrity"))
                {
                    // Unlike version and resolved, quotes are not trimmed from the integrity
                    // value.
                    packageLockDependency.Integrity = currentRow.Split(" ").Last();
                    continue;
                }

                if (currentRow.StartsWith("  dependencies:"))
                {
                    // Child rows start right after the header. Advancing i by the number of
                    // children collected skips those rows in this loop.
                    var childRows = packageRows.Skip(i + 1)
                        .ToList();

                    packageLockDependency.Dependencies = ParseDependencies(childRows);

                    if (packageLockDependency.Dependencies != null)
                    {
                        i += packageLockDependency.Dependencies.Count;
                    }
                    continue;
                }

                // Any other row, including unknown fields, is ignored.
                if (!currentRow.StartsWith("  optionalDependencies:"))
                {
                    continue;
                }

                {
                    var childRows = packageRows.Skip(i + 1)
                        .ToList();

                    packageLockDependency.OptionalDependencies = ParseDependencies(childRows);

                    if (packageLockDependency.OptionalDependencies != null)
                    {
                        i += packageLockDependency.OptionalDependencies.Count;
                    }
                }
            }

            // Indexer assignment means a repeated header replaces the earlier entry.
            dependencies[packageVersionName] = packageLockDependency;
        }

        private static List<string> ParseDependencies(IList<string> packageRows)
        {
            var result = new List<string>();

            foreach (var row in packageRows)
            {
                // Collection stops at the first row that is not four-space indented, which marks
                // the end of the child list.
                if (!row.StartsWith("    "))
                {
                    return result;
                }

                result.Add(Regex.Replace(row, PackageVersionChildPattern, PackageVersionChildReplacePattern, RegexOptions.Compiled)
                    .Trim());
            }

            return result;
        }
    }
}
