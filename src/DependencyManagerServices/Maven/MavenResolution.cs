using Peldera.CommandLineExecution.Abstractions;
using Peldera.SourceResolver.Pipeline.Common;

namespace Peldera.SourceResolver.DependencyManagerServices.Maven
{
    /// <summary>
    /// SKELETON: to be written.
    /// </summary>
    public static class MavenResolution
    {
        public static string GetMavenManifestFile(IScanContext context) => throw new System.NotImplementedException();
        public static MavenDependencyServiceResolutionResult ResolveDependencies(ICommandLineService commandLineService, string baseDirectory, string manifestFileRelativePath, IMavenResolveOptions options) => throw new System.NotImplementedException();
    }
}
