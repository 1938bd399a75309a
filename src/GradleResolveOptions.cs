/*
 * Holds the Gradle settings for one build file: whether to use the wrapper and which modules to
 * resolve besides the root.
 */
using System.Collections.Generic;
using System.Linq;
using Peldera.SourceResolver.Model.Internal;

namespace Peldera.SourceResolver
{
    public sealed class GradleResolveOptions : ResolveOptions
    {
        public bool UseGradleWrapper { get; }
        public List<string> Modules { get; }
        /// <summary>
        /// Always true; no constructor argument changes it.
        /// </summary>
        public bool IgnoreFailedPackages { get; } = true;

        public GradleResolveOptions(bool useGradleWrapper, IEnumerable<string> modules) : base(DependencyType.Gradle)
        {
	        UseGradleWrapper = useGradleWrapper;
			// A null module list becomes an empty one.
			Modules = modules?.ToList() ?? new List<string>();
        }
    }
}
