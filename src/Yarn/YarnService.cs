using Peldera.CommandLineExecution.Abstractions;

namespace Peldera.SourceResolver.Yarn
{
    /// <summary>
    /// SKELETON: to be written.
    /// </summary>
    public sealed class YarnService : IYarnService
    {
        public YarnService(ICommandLineService commandLineService) { }
        public bool IsInstalled() => throw new System.NotImplementedException();
        public void RunBuildCommand(string directory, bool ignoreScripts) => throw new System.NotImplementedException();
    }
}
