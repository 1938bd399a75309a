using Peldera.CommandLineExecution.Abstractions;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// The npm commands of NpmService run through another npm executable: the fallback binary or
    /// script at the given path.
    /// </summary>
    public sealed class NpmPartialResultFallbackService : INpmService
    {
        private readonly NpmService _npmService;

        /// <summary>
        /// Autofac delegate factory; its parameter name matches the constructor's path parameter.
        /// </summary>
        public delegate NpmPartialResultFallbackService Factory(string npmExecutablePath);

        public NpmPartialResultFallbackService(string npmExecutablePath, ICommandLineService commandLineService)
        {
            _npmService = new NpmService(commandLineService, npmExecutablePath);
        }

        public bool IsInstalled() => _npmService.IsInstalled();

        public bool GetPackageLockConfigValue(string directory) => _npmService.GetPackageLockConfigValue(directory);

        public void RunInstallCommand(string directory, bool ignoreScripts, string configFilePath) => _npmService.RunInstallCommand(directory, ignoreScripts, configFilePath);

        public void GeneratePackageLockFile(string directory, string configFilePath) => _npmService.GeneratePackageLockFile(directory, configFilePath);

        public PackageLockFile GenerateDependencyTree(string directory, bool ignoreDevDependencies) => _npmService.GenerateDependencyTree(directory, ignoreDevDependencies);
    }
}
