using System.Collections.Generic;
using Peldera.CommandLineExecution.Abstractions;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// SKELETON: to be written.
    /// </summary>
    public sealed class GradleService : IGradleService
    {
        public GradleService(ICommandLineService commandLineService) { }
        public bool IsInstalled(bool useWrapper) => throw new System.NotImplementedException();
        public (IEnumerable<GradleTextTreeRow> rows, bool hasSkippedFailedPackages) ResolveDependencies(string directory, bool ignoreFailedPackages, bool useWrapper) => throw new System.NotImplementedException();
        public (IEnumerable<GradleTextTreeRow> rows, bool hasSkippedFailedPackages) ResolveModuleDependencies(string directory, string module, bool ignoreFailedPackages, bool useWrapper) => throw new System.NotImplementedException();
    }
}
