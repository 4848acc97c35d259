namespace Saxon.Hej.om
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.pattern.qname;
    using Saxon.Hej.type;

    /// <summary>
    /// The whitespace rules of xsl:strip-space and xsl:preserve-space: the best rule matching an
    /// element's name (by import precedence, then the priority of its name test, then declaration
    /// order) says whether its whitespace-only text is stripped; elements no rule matches keep it.
    /// </summary>
    public class SelectedElementsSpaceStrippingRule : SpaceStrippingRule
    {
        private readonly List<(QNameTest test, bool preserve, int precedence, double priority)> rules = new List<(QNameTest, bool, int, double)>();

        /// <summary>Add a rule; later rules win over earlier ones of the same precedence and priority.</summary>
        public void addRule(QNameTest test, bool preserve, int precedence, double priority)
        {
            rules.Add((test, preserve, precedence, priority));
        }

        public int isSpacePreserving(NodeName nodeName, SchemaType schemaType)
        {
            StructuredQName name = nodeName.getStructuredQName();
            (QNameTest test, bool preserve, int precedence, double priority)? best = null;
            foreach (var r in rules)
            {
                if (r.test.matches(name) && (best == null || r.precedence > best.Value.precedence
                    || r.precedence == best.Value.precedence && r.priority >= best.Value.priority))
                {
                    best = r;
                }
            }
            return best == null || best.Value.preserve ? Stripper.ALWAYS_PRESERVE : Stripper.ALWAYS_STRIP;
        }

        public ProxyReceiver makeStripper(Receiver next) => new Stripper(this, next);

        /// <summary>Export each rule as a strip element: its name test, p="1" for a preserve rule, precedence and priority.</summary>
        public void export(Saxon.Hej.trace.ExpressionPresenter presenter)
        {
            foreach (var r in rules)
            {
                presenter.startElement("strip");
                presenter.emitAttribute("test", r.test.ToString());
                presenter.emitAttribute("p", r.preserve ? "1" : "0");
                presenter.emitAttribute("prec", r.precedence.ToString());
                presenter.emitAttribute("prio", r.priority.ToString(System.Globalization.CultureInfo.InvariantCulture));
                presenter.endElement();
            }
        }
    }
}
