using System;
using System.Collections.Generic;
using System.Linq;

namespace Peldera.Infra
{
    /// <summary>
    /// Null-tolerant helpers for strings and sequences.
    /// </summary>
    public static class EnumerableExtensions
    {
        public static bool IsNullOrWhitespace(this string value) => string.IsNullOrWhiteSpace(value);

        public static bool EqualsIgnoreCase(this string value, string other) => string.Equals(value, other, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Whether a relative path is the directory or lies under it; an empty directory holds every path.
        /// </summary>
        public static bool IsInDirectory(this string path, string directory) =>
            directory.Length == 0 || path == directory || path.StartsWith(directory + System.IO.Path.DirectorySeparatorChar);

        public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> source) => source ?? Enumerable.Empty<T>();

        public static bool None<T>(this IEnumerable<T> source) => source == null || !source.Any();

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source) => source.None();

        public static Maybe<T> FirstOrNone<T>(this IEnumerable<T> source)
        {
            foreach (var item in source.EmptyIfNull())
            {
                return Maybe<T>.Set(item);
            }

            return Maybe<T>.None;
        }
    }
}
