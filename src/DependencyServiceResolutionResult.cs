using System.Collections.Generic;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// The tree rows a package manager service read, and whether some requirements were skipped.
    /// </summary>
    public sealed class DependencyServiceResolutionResult<TRow> where TRow : TextTreeRow
    {
        public DependencyServiceResolutionResult(IReadOnlyCollection<TRow> dependencies, bool isPartialResult)
        {
            Dependencies = dependencies;
            IsPartialResult = isPartialResult;
        }

        public IReadOnlyCollection<TRow> Dependencies { get; }

        public bool IsPartialResult { get; }
    }
}
