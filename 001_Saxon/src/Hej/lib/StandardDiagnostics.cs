namespace Saxon.Hej.lib
{
    using System.Text;
    using Saxon.Hej.expr;

    /// <summary>Descriptions of the state of an execution, for diagnostics.</summary>
    public class StandardDiagnostics
    {
        /// <summary>
        /// The stack of component calls leading to the context, innermost first: one line per template, function
        /// or other component entered, with its name and where it is declared.
        /// </summary>
        public static string stackTrace(XPathContext context)
        {
            StringBuilder sb = new StringBuilder();
            Component last = null;
            for (XPathContext c = context; c != null; c = c.getCaller())
            {
                Component component = c.getCurrentComponent();
                if (component != null && component != last)
                {
                    expr.instruct.Actor actor = component.getActor();
                    sb.Append("  at ").Append(actor.getSymbolicName())
                        .Append(" (").Append(actor.getSystemId()).Append('#').Append(actor.getLineNumber()).Append(")\n");
                    last = component;
                }
            }
            return sb.ToString();
        }
    }
}
