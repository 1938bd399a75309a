using System.Collections.Generic;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// The targets of a restore's project.assets.json: per target framework, the packages and
    /// projects by name.
    /// </summary>
    public sealed class ProjectLockFile
    {
        public Dictionary<string, Dictionary<string, ProjectLockFileDependency>> TargetFrameWorks { get; set; }
    }
}
