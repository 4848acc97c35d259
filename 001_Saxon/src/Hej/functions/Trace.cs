namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>
    /// fn:trace($value, $label?): returns the value unchanged, writing each item (with the label) to the
    /// execution's trace destination.
    /// </summary>
    public class Trace : SystemFunction, trace.Traceable
    {
        public override string getStreamerName() => "Trace";

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            GroundedValue value = arguments[0].materialize();
            string label = getArity() > 1 ? arguments[1].head().getStringValue() : "trace";
            Logger @out = context.getController().getTraceFunctionDestination();
            if (context.getController().isTracing())
            {
                for (int i = 0; i < value.getLength(); i++)
                {
                    notifyListener(label, value.itemAt(i), context);
                }
            }
            else if (@out != null)
            {
                if (value.getLength() == 0)
                {
                    @out.info(label + ": empty sequence");
                }
                for (int i = 0; i < value.getLength(); i++)
                {
                    traceItem(value.itemAt(i), label, @out);
                }
            }
            return value;
        }

        /// <summary>Tells the trace listener of a traced value: an enter and a leave event whose properties are the label and the item.</summary>
        public void notifyListener(string label, Item val, XPathContext context)
        {
            TraceListener listener = context.getController().getTraceListener();
            listener.enter(this, new System.Collections.Generic.Dictionary<string, object> { ["label"] = label, ["value"] = val }, context);
            listener.leave(this);
        }

        /// <summary>A trace call is reported as itself; where it stands is not kept.</summary>
        public s9api.Location getLocation() => expr.parser.Loc.NONE;

        /// <summary>Writes one item with its label: a node as its path and kind, another item as its depiction.</summary>
        public static void traceItem(Item val, string label, Logger @out)
        {
            @out.info(label + ": " + (val is NodeInfo n ? tree.util.Navigator.getPath(n) + " " : "") + Err.depict(val));
        }
    }
}
