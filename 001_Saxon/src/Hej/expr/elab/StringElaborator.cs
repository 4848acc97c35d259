namespace Saxon.Hej.expr.elab
{
    using Saxon.Hej.str;
    using Saxon.Hej.value;

    /// <summary>
    /// Base for elaborators of expressions that deliver a single xs:string: the other evaluators wrap the
    /// string, and an absent value (null) is the empty sequence.
    /// </summary>
    public abstract class StringElaborator : ItemElaborator
    {
        public abstract override UnicodeStringEvaluator elaborateForUnicodeString(bool zeroLengthWhenAbsent);

        public override ItemEvaluator elaborateForItem()
        {
            UnicodeStringEvaluator eval = elaborateForUnicodeString(false);
            return context =>
            {
                UnicodeString s = eval(context);
                return s == null ? null : new StringValue(s);
            };
        }
    }
}
