using System.Text.RegularExpressions;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// One row of Gradle's dependencies report: 5 characters per level, then `group:name:version`
    /// with an optional ` -> resolvedVersion`, ` FAILED` or ` (*)`, or a `project :name` row.
    /// </summary>
    public sealed class GradleTextTreeRow : TextTreeRow
    {
        private static readonly Regex RowRegex = new Regex(@"^(?<indent>(?:[| ] {4})*)[+\\]--- (?:(?<project>project \S+)|(?<name>[^:\s]+:[^:\s]+):(?<version>\S+)(?: -> (?<resolved>\S+))?(?<failed> FAILED)?)(?: \(\*\))?$");

        private GradleTextTreeRow(int depth, string name, string version, bool isProject, bool isFailed) : base(depth, name, version)
        {
            IsProject = isProject;
            IsFailed = isFailed;
        }

        public bool IsProject { get; }

        public bool IsFailed { get; }

        /// <summary>
        /// The row of a line, or null when the line is no package or project row.
        /// </summary>
        public static GradleTextTreeRow Parse(string line)
        {
            var match = RowRegex.Match(line.TrimEnd());
            if (!match.Success)
            {
                return null;
            }

            var groups = match.Groups;
            var version = groups["resolved"].Success ? groups["resolved"].Value : groups["version"].Value;
            return groups["project"].Success
                ? new GradleTextTreeRow(groups["indent"].Length / 5, groups["project"].Value, null, true, false)
                : new GradleTextTreeRow(groups["indent"].Length / 5, groups["name"].Value, version, false, groups["failed"].Success);
        }
    }
}
