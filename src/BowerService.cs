using System.Collections.Generic;
using Peldera.CommandLineExecution.Abstractions;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// SKELETON: to be written.
    /// </summary>
    public sealed class BowerService : IBowerService
    {
        public BowerService(ICommandLineService commandLineService) { }
        public bool IsInstalled() => throw new System.NotImplementedException();
        public IEnumerable<BowerTextTreeRow> ResolveDependencyTree(string directory) => throw new System.NotImplementedException();
    }
}
