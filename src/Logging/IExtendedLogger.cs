using System;

namespace Peldera.Logging.Abstractions.Interfaces
{
    /// <summary>
    /// Logger used by every class of the resolver; data is written as JSON when given.
    /// </summary>
    public interface IExtendedLogger
    {
        void Debug(string message, object data = null);

        void Info(string message);

        void Warning(string message, Exception exception = null);

        void Error(string message, Exception exception = null, object data = null);
    }
}
