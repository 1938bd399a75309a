namespace Peldera.SourceResolver
{
    /// <summary>
    /// Composer's views of a project's locked packages.
    /// </summary>
    public interface IComposerService
    {
        bool IsInstalled();

        ComposerTreeResult GenerateDependencyTree(string directory);

        ComposerListResult GenerateAllDependencyList(string directory);

        ComposerListResult GenerateProductionDependencyList(string directory);
    }
}
