namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:abs($value): the absolute value, of the primitive numeric type of the argument.</summary>
    public class Abs : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            return arguments[0].head() is NumericValue n ? primitive(n.abs()) : (Sequence)EmptySequence.getInstance();
        }

        /// <summary>The value labelled with its primitive type (xs:integer for an integer subtype).</summary>
        internal static NumericValue primitive(NumericValue n)
        {
            return n.getItemType() == n.getPrimitiveType() ? n : (NumericValue)n.copyAsSubType(n.getPrimitiveType());
        }
    }
}
