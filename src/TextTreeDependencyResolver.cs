using System.Collections.Generic;
using System.Linq;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// Turns the rows of a text tree into dependencies: depth 0 is direct, each row is a child of
    /// the nearest shallower row above it, and a repeated name and version is stored once with its
    /// children merged.
    /// </summary>
    public static class TextTreeDependencyResolver<TRow> where TRow : TextTreeRow
    {
        public static IReadOnlyCollection<ResolvedDependency> ResolveTreeDependencies(IEnumerable<TRow> rows)
        {
            var dependencies = new Dictionary<ResolvedDependencyId, ResolvedDependency>();
            var ancestors = new Stack<TRow>();

            foreach (var row in rows)
            {
                while (ancestors.Count > 0 && ancestors.Peek().Depth >= row.Depth)
                {
                    ancestors.Pop();
                }

                var dependency = new ResolvedDependency(row.Name, row.Version, row.Depth == 0, false, ResolvingModuleType.Library);
                dependencies.AddOrMergeValue(dependency);
                if (ancestors.Count > 0)
                {
                    dependencies[new ResolvedDependencyId(ancestors.Peek().Name, ancestors.Peek().Version)].AddChild(dependency.Id);
                }

                ancestors.Push(row);
            }

            return dependencies.Values.ToList();
        }
    }
}
