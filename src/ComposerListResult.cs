using System.Collections.Generic;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// The flat package list of `composer show`.
    /// </summary>
    public sealed class ComposerListResult
    {
        public List<ComposerDependency> Dependencies { get; set; } = new List<ComposerDependency>();
    }
}
