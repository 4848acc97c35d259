namespace Saxon.Hej.om
{
    using System.Collections;
    using System.Collections.Generic;
    using Saxon.Ejava.lang;

    /// <summary>An attribute map held as an array, searched sequentially: suited to the few attributes most elements have.</summary>
    public sealed class SmallAttributeMap : AttributeMap
    {
        private readonly AttributeInfo[] attributes;

        private SmallAttributeMap(AttributeInfo[] attributes)
        {
            this.attributes = attributes;
        }

        /// <summary>A map of the given attributes, which must have distinct names.</summary>
        public static AttributeMap of(IList<AttributeInfo> list)
        {
            // An empty list gives the shared EmptyAttributeMap, so no SmallAttributeMap is ever
            // empty.
            if (list.Count == 0)
            {
                return EmptyAttributeMap.INSTANCE;
            }
            AttributeInfo[] array = new AttributeInfo[list.Count];
            for (int i = 0; i < array.Length; i++)
            {
                // Each name is compared with every earlier one, which is quadratic and so suits
                // only small maps. Names match by NodeName.Equals, which for AbstractNodeName and
                // NameOfNode ignores prefixes.
                for (int j = 0; j < i; j++)
                {
                    if (array[j].getNodeName().Equals(list[i].getNodeName()))
                    {
                        throw new IllegalArgumentException("Attribute map contains duplicates: " + list[i].getNodeName().getDisplayName());
                    }
                }
                array[i] = list[i];
            }
            return new SmallAttributeMap(array);
        }

        public int size() => attributes.Length;

        /// <summary>
        /// An out-of-range index gives null.
        /// </summary>
        public AttributeInfo itemAt(int index) => index >= 0 && index < attributes.Length ? attributes[index] : null;

        public IEnumerator<AttributeInfo> GetEnumerator() => ((IEnumerable<AttributeInfo>)attributes).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
