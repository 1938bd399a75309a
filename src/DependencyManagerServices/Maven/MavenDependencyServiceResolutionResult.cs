/*
 * Holds one pom.xml's resolved dependencies and whether Maven printed warnings. The path is
 * public; the other two are read by deconstruction, as in var (deps, warned) = result.
 */
using System.Collections.Generic;

namespace Peldera.SourceResolver.DependencyManagerServices.Maven
{
    /// <summary>
    /// What mvn dependency:tree gave for one pom.xml.
    /// </summary>
    public sealed class MavenDependencyServiceResolutionResult
    {
        private readonly IReadOnlyCollection<ResolvedDependency> _dependencies;
        private readonly bool _hasWarnings;

        public MavenDependencyServiceResolutionResult(string manifestFileRelativePath, IReadOnlyCollection<ResolvedDependency> dependencies, bool hasWarnings)
        {
            ManifestFileRelativePath = manifestFileRelativePath;
            _dependencies = dependencies;
            _hasWarnings = hasWarnings;
        }

        public string ManifestFileRelativePath { get; }

        /// <summary>
        /// Hands out the stored collection itself, typed as IEnumerable, with no copy made.
        /// </summary>
        public void Deconstruct(out IEnumerable<ResolvedDependency> dependencies, out bool hasWarnings)
        {
            dependencies = _dependencies;
            hasWarnings = _hasWarnings;
        }
    }
}
