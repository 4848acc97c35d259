namespace Saxon.Hej.value
{
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.tree.iter;

    /// <summary>The empty sequence; there is a single instance.</summary>
    public sealed class EmptySequence : GroundedValue
    {
        public static readonly EmptySequence INSTANCE = new EmptySequence();

        /// <summary>
        /// The private constructor keeps INSTANCE the only instance.
        /// </summary>
        private EmptySequence()
        {
        }

        public static EmptySequence getInstance() => INSTANCE;

        /// <summary>
        /// There is no item at any position, so null is returned rather than an error.
        /// </summary>
        public Item head() => null;

        public SequenceIterator iterate() => EmptyIterator.INSTANCE;

        public Item itemAt(int n) => null;

        public int getLength() => 0;

        /// <summary>
        /// Every range of the empty sequence is empty.
        /// </summary>
        public GroundedValue subsequence(int start, int length) => this;

        public UnicodeString getUnicodeStringValue() => EmptyUnicodeString.getInstance();

        public string getStringValue() => "";

        /// <summary>
        /// The effective boolean value of () is false.
        /// </summary>
        public bool effectiveBooleanValue() => false;

        public GroundedValue reduce() => this;

        public GroundedValue materialize() => this;

        public Sequence makeRepeatable() => this;

        public string toShortString() => "()";

        public override string ToString() => "()";
    }
}
