namespace Saxon.Hej.value
{
    using System.Linq;

    /// <summary>The base of xs:hexBinary and xs:base64Binary values: a sequence of octets.</summary>
    public abstract class BinaryValue : AtomicValue
    {
        protected byte[] binaryValue;

        public byte[] getBinaryValue() => binaryValue;

        public int getLengthInOctets() => binaryValue.Length;

        /// <summary>
        /// A prefix longer than the value gives false; an empty prefix gives true.
        /// </summary>
        public bool startsWith(byte[] prefix) => binaryValue.Length >= prefix.Length && binaryValue.Take(prefix.Length).SequenceEqual(prefix);

        /// <summary>
        /// The runtime classes must match, so hexBinary and base64Binary values with the same
        /// octets are not equal.
        /// </summary>
        public override bool Equals(object other) => other is BinaryValue b && b.GetType() == GetType() && b.binaryValue.SequenceEqual(binaryValue);

        /// <summary>
        /// Built from the octets alone, so values that are Equal get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            int h = 0;
            foreach (byte b in binaryValue)
            {
                h = h * 31 + b;
            }
            return h;
        }
    }
}
