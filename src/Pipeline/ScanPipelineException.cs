using System;

namespace Peldera.SourceResolver.Pipeline.Common
{
    /// <summary>
    /// An error raised by a pipeline step; the inner exception is what the step threw.
    /// </summary>
    public sealed class ScanPipelineException : Exception
    {
        public ScanPipelineException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
