using System.Collections.Generic;
using Peldera.SourceResolver.Pip;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// What the client asks of one scan; read by the start from a JSON file.
    /// </summary>
    public sealed class ScanArguments : IScanArguments
    {
        private IReadOnlyDictionary<string, PythonVersion> _projectRelativePathsToPythonVersionsMapping = new Dictionary<string, PythonVersion>();

        public string NpmPartialResultsFallbackScriptPath { get; set; }

        public bool IgnoreDevDependencies { get; set; }

        public bool ShouldUseHoistFlagWhenUseLerna { get; set; }

        /// <summary>
        /// Folder paths ('.' for the root, "dir/*" and "*" as wildcards) to the Python version
        /// their requirements use; never null.
        /// </summary>
        public IReadOnlyDictionary<string, PythonVersion> ProjectRelativePathsToPythonVersionsMapping
        {
            get => _projectRelativePathsToPythonVersionsMapping;
            set => _projectRelativePathsToPythonVersionsMapping = value ?? new Dictionary<string, PythonVersion>();
        }
    }
}
