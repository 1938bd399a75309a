/*
 * Maven options for one manifest: its full path and an optional configuration file path, which
 * stays null when none is passed.
 */
using Peldera.SourceResolver.DependencyManagerServices.Maven;
using Peldera.SourceResolver.Model.Internal;

namespace Peldera.SourceResolver
{
    public sealed class MavenResolveOptions : ResolveOptions, IMavenResolveOptions
    {
        public string ManifestFile { get; }
        public string ConfigFileFullPath { get; }

        public MavenResolveOptions(string manifestFile,  string configFullPath = null) : base(DependencyType.Maven)
        {
            ManifestFile = manifestFile;
            ConfigFileFullPath = configFullPath;
        }
    }
}
