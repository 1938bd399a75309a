using Peldera.CommandLineExecution.Abstractions;

namespace Peldera.SourceResolver.Pip
{
    /// <summary>
    /// SKELETON: to be written.
    /// </summary>
    public sealed class PipServiceFactory : IPipServiceFactory
    {
        public PipServiceFactory(IPipCommandsProvider commandsProvider, ICommandLineService commandLineService, PipExtraArgumentsProvider extraArgumentsProvider, bool usePartialResults) { }
        public IPipService Create() => throw new System.NotImplementedException();
    }
}
