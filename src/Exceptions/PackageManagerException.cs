using System;
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.SourceResolver.Exceptions
{
    /// <summary>
    /// A package manager command failed; the status says how the manifest is reported.
    /// </summary>
    public sealed class PackageManagerException : Exception
    {
        public PackageManagerException(string message, DependencyResolverStatus status, Exception innerException = null)
            : base(message, innerException)
        {
            Status = status;
        }

        public DependencyResolverStatus Status { get; }

        public void Log(IExtendedLogger logger)
        {
            logger.Error($"{Message} [Status={Status}]", InnerException);
        }
    }
}
