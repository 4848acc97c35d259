namespace Saxon.Hej.expr.parser
{
    using Saxon.Hej.value;

    /// <summary>
    /// A hook for syntax that a product edition adds to the expression grammar. The parser consults it where
    /// such syntax may begin; the base class adds nothing.
    /// </summary>
    public class ParserExtension
    {
        /// <summary>An expression of the extended syntax where an ExprSingle may start, or null if the current token starts none.</summary>
        protected internal virtual Expression parseExtendedExprSingle(XPathParser p) => null;

        /// <summary>The expression for "lhs?*", selecting every member or entry value of the maps and arrays in lhs.</summary>
        public virtual Expression lookupStar(Expression lhs, SequenceType type, bool allow40) => new LookupAllExpression(lhs);

        /// <summary>A type pattern (an item type used as a match pattern), which needs an edition that supports it.</summary>
        public virtual Expression parseTypePattern(XPathParser p)
        {
            p.grumble("Type patterns are not available in this edition", "XTSE0340");
            return null;
        }
    }
}
