using System.IO;

namespace Peldera.CommandLineExecution.Utilities
{
    /// <summary>
    /// File lookups beside a given file.
    /// </summary>
    public static class FileFolderUtils
    {
        /// <summary>
        /// True when a file named fileName exists in the folder that holds filePath.
        /// </summary>
        public static bool DoesFileExistInSameFolder(string filePath, string fileName)
        {
            return File.Exists(Path.Combine(Path.GetDirectoryName(filePath) ?? string.Empty, fileName));
        }
    }
}
