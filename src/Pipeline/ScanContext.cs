using Peldera.SourceResolver.Pipeline.Common.Diagnostics;

namespace Peldera.SourceResolver.Pipeline.Common
{
    /// <summary>
    /// The context of a scan of one project directory.
    /// </summary>
    public sealed class ScanContext : IScanContext
    {
        public ScanContext(string projectPath)
        {
            ProjectPath = projectPath;
        }

        public string ProjectPath { get; }

        public IScanMetadataCollectionScope CreateNewNestedScope(string name) => new ScanMetadataCollectionScope(name);
    }
}
