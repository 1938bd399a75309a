/*
 * Creates one Maven resolve configuration per manifest path, each holding that manifest's full
 * path and the same configuration file path from the provider.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Peldera.Infra;
using Peldera.SourceResolver.Constants;


namespace Peldera.SourceResolver
{
	public sealed class MavenResolveOptionsAnalyzer : IResolveOptionsAnalyzer
	{
		private readonly IConfigurationFileProvider _configurationFileProvider;

		public MavenResolveOptionsAnalyzer(IConfigurationFileProvider configurationFileProvider)
		{
			_configurationFileProvider = configurationFileProvider;
		}

		public DependencyResolutionConfiguration GenerateResolveOptions(IReadOnlyCollection<string> relativeFilePaths, string baseDirectory, ScanArguments clientScanArguments)
		{
			var resolveConfiguration = new DependencyResolutionConfiguration();
			// Looked up once per call and shared by every manifest.
			var configPath = _configurationFileProvider.GetConfigurationFilePath(baseDirectory, Maven.ConfigurationFileName);

			var manifests = GetManifests(relativeFilePaths);			
			foreach (var manifest in manifests)
			{
				resolveConfiguration.FileResolveConfigurations.Add(manifest, new ResolvingConfiguration
				{
					ResolveOptions = new MavenResolveOptions(Path.Combine(baseDirectory, manifest), configPath)
				});
			}

			return resolveConfiguration;
		}

		private static IEnumerable<string> GetManifests(IEnumerable<string> relativeFilePaths)
		{
			// Matched by file name only, ignoring case, so manifests in any subdirectory are
			// included.
			return relativeFilePaths.Where(filePath => Path.GetFileName(filePath).EqualsIgnoreCase(Maven.ManifestFileName));
		}

	}
}
