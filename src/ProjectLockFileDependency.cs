using System.Collections.Generic;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// One package or project of a target framework, with its dependencies' names and versions.
    /// </summary>
    public sealed class ProjectLockFileDependency
    {
        public NugetDependencyType Type { get; set; }

        public string Version { get; set; }

        public Dictionary<string, string> Dependencies { get; set; }
    }
}
