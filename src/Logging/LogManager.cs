using System.Diagnostics;
using System.Runtime.CompilerServices;
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.Logging.Logger
{
    /// <summary>
    /// Hands out loggers named after the class that asks for one.
    /// </summary>
    public static class LogManager
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IExtendedLogger GetCurrentClassLogger()
        {
            var callerType = new StackFrame(1, false).GetMethod()?.DeclaringType;
            return GetLogger(callerType?.Name ?? "Unknown");
        }

        public static IExtendedLogger GetLogger(string name) => new StandardErrorLogger(name);
    }
}
