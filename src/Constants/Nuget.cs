/*
 * Holds NuGet file names; the project-file pattern is a property that builds a new ScanFilePattern
 * on every read.
 */
namespace Peldera.SourceResolver.Constants
{
    public static class Nuget
    {
        public static ScanFilePattern ManifestFilePattern => new ScanFilePattern("*.csproj");

        public static readonly string ConfigurationFileName = "nuget.config";
        public static readonly string LegacyManifestFileName = "packages.config";
    }
}
