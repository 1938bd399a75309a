/*
 * Declares Maven as the dependency type, with its manifest file name as the only supported
 * pattern.
 */
using Peldera.SourceResolver.Constants;

namespace Peldera.SourceResolver
{
	public sealed class MavenDependencyResolutionConfiguration : IDependencyResolutionConfiguration
	{
		public ScanFilePattern SupportedFilePatterns => new ScanFilePattern(Maven.ManifestFileName);

		public DependencyType DependencyType => DependencyType.Maven;
	}
}
