using System.Collections.Generic;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// The top-level packages of `composer show --tree`.
    /// </summary>
    public sealed class ComposerTreeResult
    {
        public List<ComposerDependency> Dependencies { get; set; } = new List<ComposerDependency>();
    }
}
