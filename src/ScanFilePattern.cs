using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// File name patterns with '*' and '?' wildcards, matched case-insensitively against the file
    /// name of a path.
    /// </summary>
    public sealed class ScanFilePattern
    {
        private readonly List<string> _patterns = new List<string>();

        public ScanFilePattern()
        {
        }

        /// <summary>
        /// Patterns are separated by ','; spaces around them are dropped.
        /// </summary>
        public ScanFilePattern(string patterns)
        {
            _patterns.AddRange(patterns.Split(',').Select(p => p.Trim()).Where(p => p.Length > 0));
        }

        public void AppendPatterns(ScanFilePattern other)
        {
            _patterns.AddRange(other._patterns.Where(p => !_patterns.Contains(p)));
        }

        public bool IsMatchingAnyPattern(string path)
        {
            var fileName = Path.GetFileName(path.Replace('\\', '/'));
            return _patterns.Any(pattern => Regex.IsMatch(fileName, "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase));
        }

        public override string ToString() => string.Join(", ", _patterns);
    }
}
