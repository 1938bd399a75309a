using System.IO;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// Tells whether a Gradle project brings its own wrapper script.
    /// </summary>
    public static class GradleWrapperValidationUtil
    {
        public static bool IsWrapperInstalled(string directory) => File.Exists(Path.Combine(directory, "gradlew"));
    }
}
