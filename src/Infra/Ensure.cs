/*
 * Guard helpers that throw at once: ArgumentNullException for null, and ArgumentException for
 * blank strings or false conditions. A missing directory throws DirectoryNotFoundException.
 */
using System;
using System.IO;

namespace Peldera.Infra
{
    /// <summary>
    /// Argument checks that throw an exception naming the argument when a check fails.
    /// </summary>
    public static class Ensure
    {
        public static void NotNull(string name, object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        public static void NotNullOrWhitespace(string name, string value)
        {
            // Empty and whitespace-only strings fail as well as null.
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException($"{name} must not be null or whitespace", name);
            }
        }

        public static void DirectoryExists(string path)
        {
            if (!Directory.Exists(path))
            {
                throw new DirectoryNotFoundException($"Directory does not exist: {path}");
            }
        }

        /// <summary>
        /// The message comes first and the condition second, unlike the other checks. The exception
        /// carries no parameter name.
        /// </summary>
        public static void That(string message, bool condition)
        {
            if (!condition)
            {
                throw new ArgumentException(message);
            }
        }
    }
}
