namespace Saxon.Hej.style
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>xsl:copy: a shallow copy of the context item (or the item selected), with the content given.</summary>
    public class XSLCopy : StyleElement
    {
        private Expression select;
        /// <summary>
        /// Both namespace flags default to true when their attributes are absent.
        /// </summary>
        private bool copyNamespaces = true;
        private bool inheritNamespaces = true;
        private List<StructuredQName> attributeSets = new List<StructuredQName>();
        private string validationAtt, typeAtt;
        private int validation;
        private SchemaType schemaType;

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
                        // A whitespace-separated list of names, kept in the order given. An empty
                        // value adds none.
                        foreach (string s in Whitespace.trim(att.getValue()).Split((char[])null, global::System.StringSplitOptions.RemoveEmptyEntries))
                        {
                            attributeSets.Add(makeQName(s, "XTSE0710", "use-attribute-sets"));
                        }
                        break;
                    case "validation": validationAtt = att.getValue(); break;
                    case "type": typeAtt = att.getValue(); break;
                    default: checkUnknownAttribute(n); break;
                }
            }
            // Computed after the loop because validation and type must be judged together.
            // Conflicts are reported there.
            validation = XSLElement.validationAction(this, validationAtt, typeAtt, out schemaType);
        }

        public override void validate(ComponentDeclaration decl)
        {
            select = typeCheck("select", select);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            // The attribute-set instructions come first in the content, in the listed order,
            // followed by the sequence constructor.
            List<Expression> content = XSLAttributeSet.makeUseAttributeSets(this, attributeSets);
            content.Add(compileSequenceConstructor(exec, decl, false));
            // A null select means the context item is copied.
            Copy c = new Copy(select, copyNamespaces, inheritNamespaces, Block.makeBlock(content));
            c.setValidationAction(validation, schemaType);
            return c;
        }
    }
}
