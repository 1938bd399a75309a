/*
 * Holds the resolver setup for each relative file path and the paths to skip; both collections
 * start empty and are filled and merged by callers.
 */
using System.Collections.Generic;

namespace Peldera.SourceResolver
{
    public sealed class DependencyResolutionConfiguration
    {
        public Dictionary<string, ResolvingConfiguration> FileResolveConfigurations { get; }

        public List<string> IgnoreFiles { get; }

        public DependencyResolutionConfiguration()
        {
            FileResolveConfigurations = new Dictionary<string, ResolvingConfiguration>();
            IgnoreFiles = new List<string>();
        }
    }
}
