namespace Saxon.Hej.om
{
    using System.Collections.Generic;
    using Saxon.Hej.str;
    using Saxon.Hej.value;

    /// <summary>A grounded sequence of atomic values, such as the typed value of a node.</summary>
    public interface AtomicSequence : GroundedValue, IEnumerable<AtomicValue>
    {
        /// <summary>The canonical lexical representations of the values, separated by single spaces.</summary>
        UnicodeString getCanonicalLexicalRepresentation();
    }
}
