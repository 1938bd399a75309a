namespace Peldera.SourceResolver
{
    /// <summary>
    /// The npm commands the npm resolver and analyzer run.
    /// </summary>
    public interface INpmService
    {
        bool IsInstalled();

        /// <summary>
        /// False only when `npm config get package-lock` prints false in the directory.
        /// </summary>
        bool GetPackageLockConfigValue(string directory);

        void RunInstallCommand(string directory, bool ignoreScripts, string configFilePath);

        void GeneratePackageLockFile(string directory, string configFilePath);

        PackageLockFile GenerateDependencyTree(string directory, bool ignoreDevDependencies);
    }
}
