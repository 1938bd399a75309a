using Peldera.Infra;
using Peldera.SourceResolver.Pipeline.Common.Diagnostics;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// Restores a project and reads the lock file the restore writes.
    /// </summary>
    public interface INugetService
    {
        bool IsInstalled();

        Maybe<ProjectLockFile> ResolveDependencies(string csprojPath, IScanMetadataCollectionScope scope, string configFilePath);
    }
}
