using System.Collections.Generic;
using System.Linq;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// The dependencies found for one manifest and the status of resolving it.
    /// </summary>
    public sealed class DependencyResolutionResult
    {
        public DependencyResolutionResult(IEnumerable<ResolvedDependency> dependencies = null)
        {
            Dependencies = dependencies?.ToList() ?? new List<ResolvedDependency>();
        }

        public string PackageManagerFile { get; set; }

        public DependencyResolverStatus DependencyResolverStatus { get; set; }

        public List<ResolvedDependency> Dependencies { get; }
    }
}
