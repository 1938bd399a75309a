using System.Collections.Generic;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// A dependency from an Ivy report with the ids of the modules that call it.
    /// </summary>
    public sealed class SbtResolvedDependency
    {
        public SbtResolvedDependency(ResolvedDependency resolvedDependency, IReadOnlyCollection<ResolvedDependencyId> parents)
        {
            ResolvedDependency = resolvedDependency;
            Parents = parents;
        }

        public ResolvedDependency ResolvedDependency { get; }

        public IReadOnlyCollection<ResolvedDependencyId> Parents { get; }
    }
}
