using System.Runtime.InteropServices;

namespace Peldera.CommandLineExecution.Utilities
{
    /// <summary>
    /// The operating system this process runs on.
    /// </summary>
    public static class OperatingSystem
    {
        public static bool IsWindows() => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
    }
}
