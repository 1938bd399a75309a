namespace Peldera.SourceResolver.Pipeline.Common
{
    /// <summary>
    /// What a pipeline function returns: a value, or Ignored when it has nothing to pass on.
    /// </summary>
    public readonly struct OptionalValue<T>
    {
        public OptionalValue(T value)
        {
            Value = value;
            HasValue = true;
        }

        public static OptionalValue<T> Ignored => default;

        public bool HasValue { get; }

        public T Value { get; }
    }
}
