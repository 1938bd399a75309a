/*
 * Formats each log call as one line and writes it to standard error. All four level methods go
 * through Write, which adds the exception's type and message and then the data as JSON when they
 * are given.
 */
using System;
using Newtonsoft.Json;
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.Logging.Logger
{
    /// <summary>
    /// Writes one line per call to standard error: level, logger name, message, then the exception
    /// and the data as JSON when given.
    /// </summary>
    public sealed class StandardErrorLogger : IExtendedLogger
    {
        /// <summary>
        /// This lock is static, so lines written at the same time by any instance of this class
        /// don't interleave.
        /// </summary>
        private static readonly object WriteLock = new object();
        private readonly string _name;

        public StandardErrorLogger(string name)
        {
            _name = name;
        }

        public void Debug(string message, object data = null) => Write("DEBUG", message, null, data);

        public void Info(string message) => Write("INFO", message, null, null);

        public void Warning(string message, Exception exception = null) => Write("WARN", message, exception, null);

        public void Error(string message, Exception exception = null, object data = null) => Write("ERROR", message, exception, data);

        private void Write(string level, string message, Exception exception, object data)
        {
            var line = $"{level} {_name}: {message}";
            if (exception != null)
            {
                line += $" | {exception.GetType().Name}: {exception.Message}";
            }

            if (data != null)
            {
                // If serialization throws a JsonException, the data's ToString text is used
                // instead. Other exceptions still propagate to the caller.
                try
                {
                    line += " | " + JsonConvert.SerializeObject(data);
                }
                catch (JsonException)
                {
                    line += " | " + data;
                }
            }

            lock (WriteLock)
            {
                Console.Error.WriteLine(line);
            }
        }
    }
}
