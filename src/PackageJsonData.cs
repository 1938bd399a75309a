/*
 * Holds fields read from package.json: the name, the version, and the dependency and devDependency
 * maps from package name to requested version string.
 */
namespace Peldera.SourceResolver
{
    using System.Collections.Generic;

    public sealed class PackageJsonData
    {
        public string Name { get; set; }

        public string Version { get; set; }

        public Dictionary<string, string> Dependencies { get; set; }

        public Dictionary<string, string> DevDependencies { get; set; }
    }
}
