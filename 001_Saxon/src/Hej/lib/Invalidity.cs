namespace Saxon.Hej.lib
{
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.type;

    /// <summary>
    /// A report of one way in which a document fails validation: the message and error code, the rule
    /// of XML Schema that was broken, where it happened and the path to the invalid node.
    /// </summary>
    public interface Invalidity : Location
    {
        string getMessage();

        /// <summary>The local part of the error code, or null.</summary>
        string getErrorCode();

        /// <summary>The part of the XML Schema spec that holds the broken rule (1 or 2), or -1 if not known.</summary>
        int getSchemaPart();

        /// <summary>The constraint name and clause, e.g. "cvc-complex-type.2.4", or null.</summary>
        string getConstraintReference();

        /// <summary>The path to the invalid node, or null if not known.</summary>
        AbsolutePath getPath();

        /// <summary>The path to the context node of the validation (for example of an assertion), or null.</summary>
        AbsolutePath getContextPath();

        /// <summary>The exception to throw for this invalidity.</summary>
        ValidationException makeException();
    }
}
