using System.Text.RegularExpressions;

namespace Peldera.SourceResolver.DependencyManagerServices.Maven
{
    /// <summary>
    /// One package line of mvn dependency:tree: `[INFO] `, 3 chars per level (`|  ` or 3 spaces),
    /// a branch `+- ` or `\- `, then `group:artifact:type[:classifier]:version:scope`.
    /// </summary>
    public sealed class MavenTextTreeRow : TextTreeRow
    {
        private static readonly Regex RowPattern = new Regex(@"^\[INFO\] ((?:[| ]  )*)[+\\]- (\S+)");

        private MavenTextTreeRow(int depth, string name, string version) : base(depth, name, version)
        {
        }

        /// <summary>
        /// The row of a line, or null when the line holds no package.
        /// </summary>
        public static MavenTextTreeRow Parse(string line)
        {
            var match = RowPattern.Match(line);
            if (!match.Success)
            {
                return null;
            }

            var coordinates = match.Groups[2].Value.Split(':');
            return new MavenTextTreeRow(match.Groups[1].Length / 3, $"{coordinates[0]}:{coordinates[1]}", coordinates[coordinates.Length - 2]);
        }
    }
}
