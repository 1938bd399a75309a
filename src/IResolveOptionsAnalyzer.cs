/*
 * Declares turning scanned relative file paths and client scan arguments into per-file resolve
 * options, as the pip analyzer does.
 */
using System.Collections.Generic;

namespace Peldera.SourceResolver
{
    public interface IResolveOptionsAnalyzer
    {
        DependencyResolutionConfiguration GenerateResolveOptions(IReadOnlyCollection<string> relativeFilePaths, string baseDirectory, ScanArguments clientScanArguments);
    }
}
