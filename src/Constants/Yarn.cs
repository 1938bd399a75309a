/*
 * Holds Yarn file names, reusing the npm manifest name so both tools look for one file.
 */
namespace Peldera.SourceResolver.Constants
{
    public static class Yarn
    {
        public static readonly string ManifestFileName = Npm.ManifestFileName;
        public static readonly string ConfigurationFileName = ".yarnrc";
        public static readonly string LockFileName = "yarn.lock";
    }
}
