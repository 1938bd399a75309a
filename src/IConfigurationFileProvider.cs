/*
 * Declares a lookup that returns a configuration file's path from a base directory and file name.
 */
using Peldera.SourceResolver.Exceptions;

namespace Peldera.SourceResolver
{
    public interface IConfigurationFileProvider
    {
        string GetConfigurationFilePath(string baseDirectory, string configurationFileName);
    }
}
