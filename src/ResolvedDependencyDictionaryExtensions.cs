using System.Collections.Generic;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// Keeps one entry per dependency id in a dictionary.
    /// </summary>
    public static class ResolvedDependencyDictionaryExtensions
    {
        /// <summary>
        /// Adds the dependency, or merges its children and a true IsDirect into the stored one.
        /// </summary>
        public static void AddOrMergeValue(this IDictionary<ResolvedDependencyId, ResolvedDependency> dependencies, ResolvedDependency dependency)
        {
            if (!dependencies.TryGetValue(dependency.Id, out var stored))
            {
                dependencies.Add(dependency.Id, dependency);
                return;
            }

            stored.IsDirect |= dependency.IsDirect;
            foreach (var child in dependency.Children)
            {
                stored.AddChild(child);
            }
        }
    }
}
