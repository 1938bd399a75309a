/*
 * Gathers diagnostic key/value pairs under a slash-joined scope name and writes them as one debug
 * log entry when the scope is disposed. A child scope starts empty and logs on its own, so its
 * values never reach the parent.
 */
using System.Collections.Generic;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Logger;

namespace Peldera.SourceResolver.Pipeline.Common.Diagnostics
{
    /// <summary>
    /// Keeps the diagnostic values of a scope and logs them, with the scope's name, when disposed.
    /// </summary>
    public sealed class ScanMetadataCollectionScope : IScanMetadataCollectionScope
    {
        private static readonly IExtendedLogger Logger = LogManager.GetCurrentClassLogger();
        private readonly string _name;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public ScanMetadataCollectionScope(string name)
        {
            _name = name;
        }

        public IScanMetadataCollectionScope StartNewScope(string name) => new ScanMetadataCollectionScope($"{_name}/{name}");

        /// <summary>
        /// Reusing a key overwrites the earlier value, whether it was a string or a number.
        /// </summary>
        public void AddDiagnosticStringValue(string key, string value) => _values[key] = value;

        public void AddDiagnosticNumericValue(string key, double value) => _values[key] = value;

        public void Dispose()
        {
            // A scope that collected nothing writes no log entry.
            if (_values.Count > 0)
            {
                Logger.Debug($"Diagnostics of {_name}", _values);
            }
        }
    }
}
