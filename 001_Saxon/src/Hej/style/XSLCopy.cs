namespace Saxon.Hej.style
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>xsl:copy: a shallow copy of the context item (or the item selected), with the content given.</summary>
    public class XSLCopy : StyleElement
    {
        private Expression select;
        private bool copyNamespaces = true;
        private bool inheritNamespaces = true;
        private List<StructuredQName> attributeSets = new List<StructuredQName>();

        public override bool isInstruction() => true;

        protected internal override bool mayContainSequenceConstructor() => true;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName n = att.getNodeName();
                switch (n.hasURI(NamespaceUri.NULL) ? n.getLocalPart() : "")
                {
                    case "select": select = makeExpression(att.getValue(), att); break;
                    case "copy-namespaces": copyNamespaces = processBooleanAttribute("copy-namespaces", att.getValue()); break;
                    case "inherit-namespaces": inheritNamespaces = processBooleanAttribute("inherit-namespaces", att.getValue()); break;
                    case "use-attribute-sets":
                        foreach (string s in Whitespace.trim(att.getValue()).Split((char[])null, global::System.StringSplitOptions.RemoveEmptyEntries))
                        {
                            attributeSets.Add(makeQName(s, "XTSE0710", "use-attribute-sets"));
                        }
                        break;
                    case "validation": XSLElement.checkValidation(this, att.getValue()); break;
                    case "type": compileError("The type attribute requires a schema-aware processor", "XTSE1660"); break;
                    default: checkUnknownAttribute(n); break;
                }
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            select = typeCheck("select", select);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            List<Expression> content = XSLAttributeSet.makeUseAttributeSets(this, attributeSets);
            content.Add(compileSequenceConstructor(exec, decl, false));
            return new Copy(select, copyNamespaces, inheritNamespaces, Block.makeBlock(content));
        }
    }
}
