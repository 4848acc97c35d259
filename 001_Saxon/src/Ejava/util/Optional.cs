using System.Collections.Generic;

namespace Saxon.Ejava.util
{
    /// <summary>
    /// A value that may be absent. Two optionals are equal when both are empty or both hold equal
    /// values.
    /// </summary>
    public sealed class Optional<T>
    {
        private static readonly Optional<T> EMPTY = new Optional<T>(false, default);

        private readonly bool present;
        private readonly T value;

        private Optional(bool present, T value)
        {
            this.present = present;
            this.value = value;
        }

        public static Optional<T> empty() => EMPTY;

        /// <summary>
        /// Wraps a value, which must not be null.
        /// </summary>
        public static Optional<T> of(T value)
        {
            if (value == null)
            {
                throw new lang.NullPointerException();
            }
            return new Optional<T>(true, value);
        }

        /// <summary>
        /// Wraps a value, giving the empty optional for null.
        /// </summary>
        public static Optional<T> ofNullable(T value) => value == null ? EMPTY : new Optional<T>(true, value);

        public bool isPresent() => present;

        /// <summary>
        /// The value; throws NoSuchElementException when empty.
        /// </summary>
        public T get()
        {
            if (!present)
            {
                throw new NoSuchElementException("No value present");
            }
            return value;
        }

        public override bool Equals(object obj)
        {
            return obj is Optional<T> other && present == other.present && EqualityComparer<T>.Default.Equals(value, other.value);
        }

        public override int GetHashCode() => present ? EqualityComparer<T>.Default.GetHashCode(value) : 0;
    }
}
