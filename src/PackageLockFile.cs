/*
 * Holds a lock file's name, version, requires flag and a dependency map that starts empty and can
 * be filled but never replaced.
 */
using System;
using System.Collections.Generic;

namespace Peldera.SourceResolver
{
    public class PackageLockFile
    {
        public PackageLockFile()
        {
            Dependencies = new Dictionary<string, PackageLockDependency>();
        }
        
		public Dictionary<string, PackageLockDependency> Dependencies { get; }
		
		public string Name { get; set; }
		
		public bool Requires { get; set; }
		
		public string Version { get; set; }
    }
}
