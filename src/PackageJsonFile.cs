/*
 * Holds dependencies and dev dependencies as string-to-string maps, both starting empty but
 * replaceable through their setters.
 */
using System.Collections.Generic;

namespace Peldera.SourceResolver
{
    public class PackageJsonFile
    {
        public PackageJsonFile()
        {
            Dependencies = new Dictionary<string, string>();
            DevDependencies = new Dictionary<string, string>();
        }

        public Dictionary<string, string> Dependencies { get; set; }
        
        public Dictionary<string, string> DevDependencies { get; set; }
        
    }
}
