using System;

namespace Peldera.SourceResolver.Pipeline.Common
{
    /// <summary>
    /// A value, nothing, or an error travelling through the pipeline with its scan context.
    /// </summary>
    public interface IContextualPayload<T, TContext>
    {
        TContext Context { get; }

        bool HasValue { get; }

        T Value { get; }

        ScanPipelineException Error { get; }

        /// <summary>
        /// Runs the function on the value (default(T) when the payload holds an error) and wraps
        /// what it returns, or what it throws, in a new payload.
        /// </summary>
        IContextualPayload<TOut, TContext> Process<TOut>(Func<T, TContext, OptionalValue<TOut>> function, ProcessOptions options = ProcessOptions.None);

        /// <summary>
        /// Calls the action and returns true when the payload holds an error.
        /// </summary>
        bool HandleError(Action<ScanPipelineException, TContext> handler);
    }
}
