using System.Collections.Generic;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// One package of the tree that `npm ls --json --long` prints.
    /// </summary>
    public sealed class PackageLockDependency
    {
        public string Version { get; set; }

        public string Resolved { get; set; }

        public bool Dev { get; set; }

        public bool Missing { get; set; }

        public Dictionary<string, PackageLockDependency> Dependencies { get; set; }
    }
}
