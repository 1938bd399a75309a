using System.Collections.Generic;
using Peldera.CommandLineExecution.Abstractions;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// SKELETON: to be written.
    /// </summary>
    public sealed class SbtService : ISbtService
    {
        public SbtService(ICommandLineService commandLineService) { }
        public bool IsInstalled(string directory) => throw new System.NotImplementedException();
        public IEnumerable<IvyReport> ResolveDependencies(string buildSbtPath) => throw new System.NotImplementedException();
    }
}
