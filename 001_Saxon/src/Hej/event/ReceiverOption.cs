namespace Saxon.Hej.@event
{
    /// <summary>Bit-significant option flags passed in the properties argument of receiver events.</summary>
    public static class ReceiverOption
    {
        public const int NONE = 0;
        public const int DISABLE_ESCAPING = 1;
        public const int DEFAULTED_VALUE = 8;
        /// <summary>On a start-element event: the element is nilled (xsi:nil="true").</summary>
        public const int NILLED_ELEMENT = 0x200;
        public const int REJECT_DUPLICATES = 0x20;
        public const int NAMESPACE_OK = 0x40;
        public const int DISINHERIT_NAMESPACES = 0x80;
        public const int IS_ID = 0x800;
        public const int IS_IDREF = 0x1000;
        public const int HAS_CHILDREN = 0x40000;
        public const int ALL_NAMESPACES = 0x80000;
        /// <summary>On a text event: the space that separates adjacent atomic values.</summary>
        public const int SEPARATOR = 0x100000;

        public static bool contains(int options, int option)
        {
            return (options & option) != 0;
        }
    }
}
