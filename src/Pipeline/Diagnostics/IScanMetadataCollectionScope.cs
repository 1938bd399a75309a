using System;

namespace Peldera.SourceResolver.Pipeline.Common.Diagnostics
{
    /// <summary>
    /// Collects diagnostic values for one part of a scan.
    /// </summary>
    public interface IScanMetadataCollectionScope : IDisposable
    {
        IScanMetadataCollectionScope StartNewScope(string name);

        void AddDiagnosticStringValue(string key, string value);

        void AddDiagnosticNumericValue(string key, double value);
    }
}
