using System.Collections.Generic;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// Runs sbt for a build and reads the Ivy reports it writes.
    /// </summary>
    public interface ISbtService
    {
        bool IsInstalled(string directory);

        IEnumerable<IvyReport> ResolveDependencies(string buildSbtPath);
    }
}
