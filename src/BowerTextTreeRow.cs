using System.Text.RegularExpressions;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// One package row of `bower list`: 2 characters per level, a branch, then `name#version`
    /// with an optional ` extraneous` or ` incompatible with range`.
    /// </summary>
    public sealed class BowerTextTreeRow : TextTreeRow
    {
        private static readonly Regex RowRegex = new Regex(@"^(?<indent>(?:[│ ] )*)[├└]─[─┬] (?<name>[^#\s]+)#(?<version>\S+)");

        private BowerTextTreeRow(int depth, string name, string version) : base(depth, name, version)
        {
        }

        /// <summary>
        /// The row of a line, or null for the project line and packages that are not installed.
        /// </summary>
        public static BowerTextTreeRow Parse(string line)
        {
            var match = RowRegex.Match(line);
            return match.Success ? new BowerTextTreeRow(match.Groups["indent"].Length / 2, match.Groups["name"].Value, match.Groups["version"].Value) : null;
        }
    }
}
