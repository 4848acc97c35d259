namespace Saxon.Hej.trans.rules
{
    using Saxon.Hej.@event;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.type;

    /// <summary>
    /// The built-in rules of on-no-match="shallow-copy": a document or element is copied without
    /// its contents, and templates are applied to its attributes and children to give the
    /// contents of the copy; any other item is copied.
    /// </summary>
    public class ShallowCopyRuleSet : BuiltInRuleSet
    {
        private static readonly ShallowCopyRuleSet THE_INSTANCE = new ShallowCopyRuleSet();

        public static ShallowCopyRuleSet getInstance() => THE_INSTANCE;

        public override void process(Item item, ParameterSet parameters, ParameterSet tunnelParams,
            Outputter output, XPathContext context, Location locationId)
        {
            // Only documents and elements are rebuilt here; every other item is copied whole in
            // the else branch.
            if (item is NodeInfo node && (node.getNodeKind() == Type.DOCUMENT || node.getNodeKind() == Type.ELEMENT))
            {
                bool element = node.getNodeKind() == Type.ELEMENT;
                if (element)
                {
                    // The copy is given the untyped annotation, so the source element's type
                    // annotation is not kept.
                    output.startElement(NameOfNode.makeName(node), Untyped.getInstance(), locationId, ReceiverOption.NONE);
                    // Namespaces go right after the start tag, before any attribute or child that
                    // templates may produce.
                    output.namespaces(node.getAllNamespaces(), ReceiverOption.NONE);
                }
                else
                {
                    output.startDocument(ReceiverOption.NONE);
                }
                // True for elements, so templates reach attributes as well as children; a document
                // has only children.
                applyToContents(node, element, parameters, tunnelParams, output, context, locationId);
                // The closing event must match the opening event chosen above.
                if (element)
                {
                    output.endElement();
                }
                else
                {
                    output.endDocument();
                }
            }
            else
            {
                output.append(item, locationId, ReceiverOption.ALL_NAMESPACES);
            }
        }

        public override BuiltInRules[] getActionForParentNodes(int nodeKind) => new[] { BuiltInRules.SHALLOW_COPY };

        public override string getName() => "shallow-copy";
    }
}
