using Peldera.CommandLineExecution.Abstractions;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// SKELETON: to be written.
    /// </summary>
    public sealed class LernaService : ILernaService
    {
        public LernaService(ICommandLineService commandLineService) { }
        public bool IsInstalled() => throw new System.NotImplementedException();
        public void RunBootstrapCommand(string directory, bool hoist) => throw new System.NotImplementedException();
    }
}
