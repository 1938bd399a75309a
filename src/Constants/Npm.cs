/*
 * Holds the npm manifest, configuration and lock file names; Yarn reuses the manifest name.
 */
namespace Peldera.SourceResolver.Constants
{
    public static class Npm
    {
        public static readonly string ManifestFileName = "package.json";
        public static readonly string ConfigurationFileName = ".npmrc";
        public static readonly string LockFileName = "package-lock.json";
    }
}
