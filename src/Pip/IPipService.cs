using System;
using Peldera.SourceResolver.Pipeline.Common.Diagnostics;

namespace Peldera.SourceResolver.Pip
{
    /// <summary>
    /// Installs a requirements file into a temporary environment and reads its dependency tree;
    /// disposing deletes the environment.
    /// </summary>
    public interface IPipService : IDisposable
    {
        bool IsInstalled();

        DependencyServiceResolutionResult<PipTextTreeRow> ResolveDependencies(string requirementsPath, IScanMetadataCollectionScope scope);
    }
}
