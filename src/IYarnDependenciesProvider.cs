/*
 * Declares reading the yarn lock file in a directory into resolved dependencies.
 */
using System.Collections.Generic;

namespace Peldera.SourceResolver
{
    public interface IYarnDependenciesProvider
    {
        IEnumerable<ResolvedDependency> ParseYarnLockFile(string dirPath);
    }
}
