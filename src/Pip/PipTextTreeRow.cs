using System.Text.RegularExpressions;

namespace Peldera.SourceResolver.Pip
{
    /// <summary>
    /// One package line of pipdeptree's text tree: a root `name==version`, or a child indented two
    /// spaces per level below the first, `- name [required: spec, installed: version]`.
    /// </summary>
    public sealed class PipTextTreeRow : TextTreeRow
    {
        private static readonly Regex RowPattern = new Regex(@"^(?:(?<name>\S+)==(?<version>\S+)|(?<indent> *)- (?<name>\S+) \[required: .*, installed: (?<version>[^?\]]+)\])$");

        public PipTextTreeRow(int depth, string name, string version) : base(depth, name, version) { }

        /// <summary>
        /// The row of a line, with its name normalized; null for a line that holds no installed
        /// package (blank, or `installed: ?`).
        /// </summary>
        public static PipTextTreeRow Parse(string line)
        {
            var match = RowPattern.Match(line);
            if (!match.Success)
            {
                return null;
            }

            var indent = match.Groups["indent"];
            return new PipTextTreeRow(indent.Success ? indent.Length / 2 + 1 : 0, RequirementsParser.NormalizeName(match.Groups["name"].Value), match.Groups["version"].Value);
        }
    }
}
