using System.Collections.Generic;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// SKELETON: to be written.
    /// </summary>
    public sealed class IvyReport
    {
        public IReadOnlyCollection<SbtResolvedDependency> ToResolvedDependenciesTree() => throw new System.NotImplementedException();
    }
}
