/*
 * Holds the file names used to find Maven project manifests and settings.
 */
namespace Peldera.SourceResolver.Constants
{
    public static class Maven
    {
        public static readonly string ManifestFileName = "pom.xml";
        public static readonly string ConfigurationFileName = "settings.xml";
    }
}
