using Peldera.SourceResolver.Pipeline.Common.Diagnostics;

namespace Peldera.SourceResolver.Pipeline.Common
{
    /// <summary>
    /// The scan a payload belongs to.
    /// </summary>
    public interface IScanContext
    {
        string ProjectPath { get; }

        IScanMetadataCollectionScope CreateNewNestedScope(string name);
    }
}
