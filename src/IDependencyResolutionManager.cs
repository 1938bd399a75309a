/*
 * Declares building per-file resolution configuration from scanned relative paths and client
 * arguments, and a combined pattern of resolver-required files.
 */
using System.Collections.Generic;

namespace Peldera.SourceResolver
{
    public interface IDependencyResolutionManager
    {
        DependencyResolutionConfiguration GenerateDependencyResolutionConfiguration(IReadOnlyCollection<string> relativeFilePaths, string baseDirectory, ScanArguments clientScanArguments);

        ScanFilePattern GetAllResolverRequiredFilesPattern();
    }
}
