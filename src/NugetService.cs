using Peldera.Infra;
using Peldera.CommandLineExecution.Abstractions;
using Peldera.SourceResolver.UserManagement;
using Peldera.SourceResolver.Pipeline.Common.Diagnostics;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// SKELETON: to be written.
    /// </summary>
    public sealed class NugetService : INugetService
    {
        public NugetService(ICommandLineService commandLineService, IUserContext userContext, bool usePartialResults) { }
        public bool IsInstalled() => throw new System.NotImplementedException();
        public Maybe<ProjectLockFile> ResolveDependencies(string csprojPath, IScanMetadataCollectionScope scope, string configFilePath) => throw new System.NotImplementedException();
    }
}
