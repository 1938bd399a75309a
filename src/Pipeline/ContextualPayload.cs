/*
 * Carries one pipeline item as a value, as nothing, or as an error, always paired with the scan
 * context it belongs to. The three factory methods are the only way to build one, so Error is
 * non-null only on payloads made by FromError. Process runs a step function and folds its outcome,
 * including anything the function throws, into a new payload with the same context. HandleError
 * lets a consumer react to the error case.
 */
using System;

namespace Peldera.SourceResolver.Pipeline.Common
{
    /// <summary>
    /// The payload implementation: holds a value, nothing, or an error, with the context.
    /// </summary>
    public sealed class ContextualPayload<T, TContext> : IContextualPayload<T, TContext>
    {
        private ContextualPayload(TContext context, bool hasValue, T value, ScanPipelineException error)
        {
            Context = context;
            HasValue = hasValue;
            Value = value;
            Error = error;
        }

        public static ContextualPayload<T, TContext> FromValue(T value, TContext context) => new ContextualPayload<T, TContext>(context, true, value, null);

        public static ContextualPayload<T, TContext> Empty(TContext context) => new ContextualPayload<T, TContext>(context, false, default, null);

        public static ContextualPayload<T, TContext> FromError(ScanPipelineException error, TContext context) => new ContextualPayload<T, TContext>(context, false, default, error);

        public TContext Context { get; }

        public bool HasValue { get; }

        public T Value { get; }

        public ScanPipelineException Error { get; }

        public IContextualPayload<TOut, TContext> Process<TOut>(Func<T, TContext, OptionalValue<TOut>> function, ProcessOptions options = ProcessOptions.None)
        {
            // Only a plain empty payload with IgnoreEmpty skips the function. An error payload, or
            // an empty one under None, still calls it with default(T), and the new payload does
            // not carry the old Error.
            if (!HasValue && Error == null && options == ProcessOptions.IgnoreEmpty)
            {
                return ContextualPayload<TOut, TContext>.Empty(Context);
            }

            try
            {
                var result = function(Value, Context);
                return result.HasValue
                    ? ContextualPayload<TOut, TContext>.FromValue(result.Value, Context)
                    : ContextualPayload<TOut, TContext>.Empty(Context);
            }
            catch (Exception e)
            {
                return ContextualPayload<TOut, TContext>.FromError(new ScanPipelineException(e.Message, e), Context);
            }
        }

        public bool HandleError(Action<ScanPipelineException, TContext> handler)
        {
            if (Error == null)
            {
                return false;
            }

            handler(Error, Context);
            return true;
        }
    }
}
