namespace Saxon.Hej.om
{
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>The attribute map of an element that has no attributes.</summary>
    public sealed class EmptyAttributeMap : AttributeMap
    {
        /// <summary>
        /// The only instance, since the constructor is private.
        /// </summary>
        public static readonly EmptyAttributeMap INSTANCE = new EmptyAttributeMap();

        private EmptyAttributeMap()
        {
        }

        public int size() => 0;

        /// <summary>
        /// Adding gives a new one-attribute SmallAttributeMap, and this map stays empty.
        /// </summary>
        public AttributeMap put(AttributeInfo att) => SmallAttributeMap.of(new List<AttributeInfo> { att });

        /// <summary>
        /// There is nothing to remove, so this map itself is returned.
        /// </summary>
        public AttributeMap remove(NodeName name) => this;

        public IEnumerator<AttributeInfo> GetEnumerator()
        {
            yield break;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
