namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>fn:position() and fn:last(): the context position and size, from the focus; XPDY0002 if it is absent.</summary>
    public abstract class PositionAndLast : SystemFunction
    {
        public class Position : PositionAndLast
        {
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                // The focus iterator carries the position. It is null when there is no context
                // item.
                FocusIterator focus = context.getCurrentIterator();
                if (focus == null)
                {
                    throw new XPathException("The context item is absent, so position() is undefined", "XPDY0002", context);
                }
                return Int64Value.makeIntegerValue(focus.position());
            }
        }

        public class Last : PositionAndLast
        {
            /// <summary>
            /// The context size comes from context.getLast(). Unlike Position, this method makes no
            /// null check of its own.
            /// </summary>
            public override Sequence call(XPathContext context, Sequence[] arguments) => Int64Value.makeIntegerValue(context.getLast());

            public override string getStreamerName() => "Last";
        }
    }
}
