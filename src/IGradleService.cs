using System.Collections.Generic;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// Runs Gradle's dependencies report for a project or one of its modules; the flag says that
    /// failed packages were left out.
    /// </summary>
    public interface IGradleService
    {
        bool IsInstalled(bool useWrapper);

        (IEnumerable<GradleTextTreeRow> rows, bool hasSkippedFailedPackages) ResolveDependencies(string directory, bool ignoreFailedPackages, bool useWrapper);

        (IEnumerable<GradleTextTreeRow> rows, bool hasSkippedFailedPackages) ResolveModuleDependencies(string directory, string module, bool ignoreFailedPackages, bool useWrapper);
    }
}
