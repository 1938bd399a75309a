/*
 * Looks up a configuration file inside a fixed hidden folder under the base directory, returning
 * its full path, or null when the file is not there.
 */
using System.IO;

namespace Peldera.SourceResolver
{
    public sealed class ConfigurationFileProvider : IConfigurationFileProvider
    {
        private const string ConfigurationFilesFolder = ".cxsca.configurations";

        public string GetConfigurationFilePath(string baseDirectory, string configurationFileName)
        {
            string configFileExpectedPath = GenerateExpectedFilePath(baseDirectory, configurationFileName);
            if (!File.Exists(configFileExpectedPath))
            {
                return null;
            }

            return configFileExpectedPath;
        }

        private static string GenerateExpectedFilePath(string baseDirectory, string configurationFileName)
        {
            // Path.Combine returns a rooted configurationFileName unchanged, dropping the base
            // directory and folder.
            return Path.Combine(baseDirectory, ConfigurationFilesFolder, configurationFileName);
        }
    }
}
