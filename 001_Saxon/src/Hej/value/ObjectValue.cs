namespace Saxon.Hej.value
{
    using System;
    using Saxon.Hej.om;
    using Saxon.Hej.str;

    /// <summary>An external object: an item wrapping an object of the host platform, of type T.</summary>
    public class ObjectValue<T> : AnyExternalObject
    {
        private readonly T value;

        public ObjectValue(T value)
        {
            this.value = value;
        }

        /// <summary>The type argument names the type under which the object is known; it is the type T itself.</summary>
        public ObjectValue(T value, Type type) : this(value)
        {
        }

        public T getObject() => value;

        public object getWrappedObject() => value;

        public Genre getGenre() => Genre.EXTERNAL;

        /// <summary>The string value is the object's own string form.</summary>
        public UnicodeString getUnicodeStringValue() => StringView.of(value == null ? "" : value.ToString());

        public AtomicSequence atomize() => new StringValue(getUnicodeStringValue());

        public override bool Equals(object other) => other is ObjectValue<T> o && Equals(value, o.value);

        public override int GetHashCode() => value == null ? 0 : value.GetHashCode();
    }
}
