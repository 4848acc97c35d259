namespace Saxon.Hej.style
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>xsl:element: an element node, with a fixed name (resolved now, with the default namespace) or a computed one.</summary>
    public class XSLElement : StyleElement
    {
        private string nameText;
        private Expression name, ns;
        private bool inheritNamespaces = true;
        private List<StructuredQName> attributeSets = new List<StructuredQName>();

        public override bool isInstruction() => true;

        protected internal override bool mayContainSequenceConstructor() => true;

        /// <summary>Check a validation attribute: only strip and preserve are possible without a schema.</summary>
        public static void checkValidation(StyleElement element, string value)
        {
            string v = Whitespace.trim(value);
            if (v == "strict" || v == "lax")
            {
                element.compileError("Schema validation requires a schema-aware processor", "XTSE1660");
            }
            else if (v != "strip" && v != "preserve")
            {
                element.invalidAttribute("validation", "strict, lax, preserve or strip");
            }
        }

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName n = att.getNodeName();
                switch (n.hasURI(NamespaceUri.NULL) ? n.getLocalPart() : "")
                {
                    case "name": nameText = att.getValue(); name = makeAttributeValueTemplate(att.getValue(), att); break;
                    case "namespace": ns = makeAttributeValueTemplate(att.getValue(), att); break;
                    case "inherit-namespaces": inheritNamespaces = processBooleanAttribute("inherit-namespaces", att.getValue()); break;
                    case "use-attribute-sets":
                        foreach (string s in Whitespace.trim(att.getValue()).Split((char[])null, global::System.StringSplitOptions.RemoveEmptyEntries))
                        {
                            attributeSets.Add(makeQName(s, "XTSE0710", "use-attribute-sets"));
                        }
                        break;
                    case "validation": checkValidation(this, att.getValue()); break;
                    case "type": compileError("The type attribute requires a schema-aware processor", "XTSE1660"); break;
                    default: checkUnknownAttribute(n); break;
                }
            }
            if (name == null)
            {
                reportAbsence("name");
            }
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            List<Expression> content = XSLAttributeSet.makeUseAttributeSets(this, attributeSets);
            content.Add(compileSequenceConstructor(exec, decl, false));
            Expression body = Block.makeBlock(content);
            if (ns == null && name is StringLiteral)
            {
                StructuredQName qn;
                try
                {
                    qn = StructuredQName.fromLexicalQName(nameText.Trim(), true, 1, getAllNamespaces());
                }
                catch (trans.XPathException e)
                {
                    compileError("Invalid element name " + nameText + ": " + e.Message, "XTDE0820");
                    return null;
                }
                return new FixedElement(new FingerprintedQName(qn.getPrefix(), qn.getNamespaceUri(), qn.getLocalPart()), NamespaceMap.emptyMap(), inheritNamespaces, body);
            }
            ComputedElement ce = new ComputedElement(name, ns, inheritNamespaces, body);
            ce.setRetainedStaticContext(makeRetainedStaticContext());
            return ce;
        }
    }
}
