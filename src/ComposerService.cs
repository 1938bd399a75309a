using Peldera.CommandLineExecution.Abstractions;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// SKELETON: to be written.
    /// </summary>
    public sealed class ComposerService : IComposerService
    {
        public ComposerService(ICommandLineService commandLineService) { }
        public bool IsInstalled() => throw new System.NotImplementedException();
        public ComposerTreeResult GenerateDependencyTree(string directory) => throw new System.NotImplementedException();
        public ComposerListResult GenerateAllDependencyList(string directory) => throw new System.NotImplementedException();
        public ComposerListResult GenerateProductionDependencyList(string directory) => throw new System.NotImplementedException();
    }
}
