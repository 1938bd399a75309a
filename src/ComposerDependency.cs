using System.Collections.Generic;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// One package that composer show prints, with its requirements when shown as a tree.
    /// </summary>
    public sealed class ComposerDependency
    {
        public string Name { get; set; }

        public string Version { get; set; }

        public List<ComposerDependency> Dependencies { get; set; } = new List<ComposerDependency>();
    }
}
