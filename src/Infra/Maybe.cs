using System;

namespace Peldera.Infra
{
    /// <summary>
    /// A value that may be absent; reading Value of None throws.
    /// </summary>
    public readonly struct Maybe<T>
    {
        private readonly T _value;

        private Maybe(T value)
        {
            _value = value;
            HasValue = true;
        }

        public static Maybe<T> None => default;

        public static Maybe<T> Set(T value) => new Maybe<T>(value);

        public bool HasValue { get; }

        public T Value => HasValue ? _value : throw new InvalidOperationException("Maybe has no value");
    }
}
