using System.Collections.Generic;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// Installs a bower project and lists its dependency tree.
    /// </summary>
    public interface IBowerService
    {
        bool IsInstalled();

        IEnumerable<BowerTextTreeRow> ResolveDependencyTree(string directory);
    }
}
