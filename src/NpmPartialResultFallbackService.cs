using Peldera.CommandLineExecution.Abstractions;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// SKELETON: to be written.
    /// </summary>
    public sealed class NpmPartialResultFallbackService : INpmService
    {
        public delegate NpmPartialResultFallbackService Factory(string npmExecutablePath);
        public NpmPartialResultFallbackService(string npmExecutablePath, ICommandLineService commandLineService) { }
        public bool IsInstalled() => throw new System.NotImplementedException();
        public bool GetPackageLockConfigValue(string directory) => throw new System.NotImplementedException();
        public void RunInstallCommand(string directory, bool ignoreScripts, string configFilePath) => throw new System.NotImplementedException();
        public void GeneratePackageLockFile(string directory, string configFilePath) => throw new System.NotImplementedException();
        public PackageLockFile GenerateDependencyTree(string directory, bool ignoreDevDependencies) => throw new System.NotImplementedException();
    }
}
