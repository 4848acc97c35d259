namespace Saxon.Hej.pattern
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.type.gnode;

    /// <summary>
    /// Matches the node supplied as the streamed argument of a streamable stylesheet function: the value
    /// of the function's first parameter, held in slot 0 of its stack frame.
    /// </summary>
    public sealed class StreamingFunctionArgumentPattern : Pattern
    {
        private static readonly StreamingFunctionArgumentPattern THE_INSTANCE = new StreamingFunctionArgumentPattern();

        public static StreamingFunctionArgumentPattern getInstance() => THE_INSTANCE;

        public override bool matches(Item item, XPathContext context)
        {
            SequenceIterator arg = context.evaluateLocalVariable(0).iterate();
            for (Item a; (a = arg.next()) != null;)
            {
                if (a.Equals(item))
                {
                    return true;
                }
            }
            return false;
        }

        public override UType getUType() => UType.XNODE;

        public override ItemType getItemType() => AnyXNodeType.getInstance();

        public override Expression copy(RebindingMap rebindings) => this;

        public override string toShortString() => "$$";
    }
}
