using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Peldera.SourceResolver.Pip
{
    /// <summary>
    /// Reads the requirement lines of a requirements file and the package names they install.
    /// </summary>
    public static class RequirementsParser
    {
        private static readonly Regex Comment = new Regex(@"(^|\s)#.*$");
        // A name is followed by the end, extras, a version spec, a marker or a URL, never by ':' or '+' of a URL itself.
        private static readonly Regex Name = new Regex(@"^[A-Za-z0-9][A-Za-z0-9._-]*(?=\s*($|[\[<>=!~;@]))");

        public static IEnumerable<string> GetPackageNames(string path, bool keepDots = false)
        {
            return GetRequirementLines(path).Select(line => Name.Match(line)).Where(m => m.Success).Select(m => NormalizeName(m.Value, keepDots));
        }

        /// <summary>
        /// The lines that name a requirement, without comments; blank and option lines (`-r`,
        /// `--index-url`, ...) are left out.
        /// </summary>
        internal static IEnumerable<string> GetRequirementLines(string path)
        {
            return File.ReadLines(path).Select(line => Comment.Replace(line, string.Empty).Trim()).Where(line => line.Length > 0 && !line.StartsWith('-'));
        }

        /// <summary>
        /// Lowercase, each run of '-', '_' and '.' as one '-', as pip compares names; with keepDots,
        /// dots stay, as in the keys pipdeptree matches installed packages by.
        /// </summary>
        internal static string NormalizeName(string name, bool keepDots = false) => Regex.Replace(name, keepDots ? "[-_]+" : "[-_.]+", "-").ToLowerInvariant();
    }
}
