namespace Saxon.Hej.lib
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.trace;

    /// <summary>Receives the events of a traced execution: the start and end of each traced construct, and of each item processed.</summary>
    public interface TraceListener
    {
        /// <summary>An execution (a run of a query or transformation) starts; a listener that needs no notice ignores it.</summary>
        void open(Controller controller) { }

        /// <summary>The execution has finished.</summary>
        void close() { }

        /// <summary>Evaluation of the construct starts; the properties describe it further (such as a trace label and value).</summary>
        void enter(Traceable info, IDictionary<string, object> properties, XPathContext context);

        /// <summary>Evaluation of the construct has finished.</summary>
        void leave(Traceable info);

        /// <summary>Processing of an item (such as a node matched by a template rule) starts.</summary>
        void startCurrentItem(Item item);

        void endCurrentItem(Item item);
    }
}
