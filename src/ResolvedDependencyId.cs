/*
 * Identifies a package by name and version with value equality, so it can key dictionaries and
 * deduplicate child lists.
 */
using System;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// A package name and version, compared by value.
    /// </summary>
    public sealed class ResolvedDependencyId : IEquatable<ResolvedDependencyId>
    {
        public ResolvedDependencyId(string name, string version)
        {
            Name = name;
            Version = version;
        }

        public string Name { get; }

        public string Version { get; }

        /// <summary>
        /// Both parts compare with ordinal, case-sensitive string equality, and the hash combines
        /// the same two fields so that it stays consistent with Equals.
        /// </summary>
        public bool Equals(ResolvedDependencyId other) => other != null && Name == other.Name && Version == other.Version;

        public override bool Equals(object obj) => Equals(obj as ResolvedDependencyId);

        public override int GetHashCode() => HashCode.Combine(Name, Version);

        public override string ToString() => $"{Name}@{Version}";
    }
}
