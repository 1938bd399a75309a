using Peldera.CommandLineExecution.Abstractions;
using Peldera.SourceResolver.Pipeline.Common.Diagnostics;

namespace Peldera.SourceResolver.Pip
{
    /// <summary>
    /// SKELETON: to be written.
    /// </summary>
    public sealed class PipService : IPipService
    {
        public PipService(IPipCommandsProvider commandsProvider, ICommandLineService commandLineService, PipExtraArgumentsProvider extraArgumentsProvider, bool usePartialResults) { }
        public bool IsInstalled() => throw new System.NotImplementedException();
        public DependencyServiceResolutionResult<PipTextTreeRow> ResolveDependencies(string requirementsPath, IScanMetadataCollectionScope scope) => throw new System.NotImplementedException();
        public void Dispose() { }
    }
}
