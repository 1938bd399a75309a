namespace Peldera.SourceResolver.Pipeline.Common
{
    /// <summary>
    /// Creates optional values with the type inferred.
    /// </summary>
    public static class OptionalValue
    {
        public static OptionalValue<T> AsOptional<T>(T value) => new OptionalValue<T>(value);
    }
}
