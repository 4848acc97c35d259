using System.Text;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Saxon.Hej.value;

namespace Saxon.Eej.xsltextn.style
{
    /// <summary>
    /// saxon:doctype: writes a document type declaration to the serialized output (output escaping disabled). Its
    /// content constructs a dtd:doctype element (namespace http://saxon.sf.net/dtd) with name, system and public
    /// attributes, holding the declarations of the internal subset: dtd:element (name, content), dtd:attlist
    /// (element) with dtd:attribute children (name, type, value), dtd:entity (name, system, public, notation,
    /// parameter="yes"; the replacement text as content) and dtd:notation (name, system, public).
    /// </summary>
    public class SaxonDoctype : ExtensionInstruction
    {
        public static readonly NamespaceUri DTD = NamespaceUri.of("http://saxon.sf.net/dtd");

        protected internal override bool mayContainSequenceConstructor() => true;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                // The element takes no attributes, so every attribute is passed to
                // checkUnknownAttribute.
                checkUnknownAttribute(att.getNodeName());
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            getConfiguration().checkLicensedFeature(
                Configuration.LicenseFeature.PROFESSIONAL_EDITION, "saxon:doctype", getPackageData().getLocalLicenseId());
        }

        /// <summary>
        /// The true flag disables output escaping, so the declaration's markup is written as it is.
        /// </summary>
        public override Expression compile(Compilation exec, ComponentDeclaration decl) =>
            new ValueOf(new Declaration(compileSequenceConstructor(exec, decl, false) ?? Literal.makeEmptySequence()), true, false);

        /// <summary>The text of the document type declaration that the dtd:doctype element of its operand describes.</summary>
        public class Declaration : UnaryExpression
        {
            public Declaration(Expression content) : base(content) { }

            protected override OperandRole getOperandRole() => OperandRole.NAVIGATE;

            public override string getExpressionName() => "doctype";

            public override ItemType getItemType() => BuiltInAtomicType.STRING;

            /// <summary>
            /// Always exactly one string, because evaluateItem either returns one or throws.
            /// </summary>
            protected internal override int computeCardinality() => StaticProperty.EXACTLY_ONE;

            public override Expression copy(RebindingMap rebindings) => new Declaration(getBaseExpression().copy(rebindings));

            public override Item evaluateItem(XPathContext context)
            {
                // Anything but a dtd:doctype element, including empty content, raises SXCH0004.
                if (!(getBaseExpression().evaluateItem(context) is NodeInfo doctype && isDtd(doctype, "doctype")))
                {
                    throw new XPathException("The content of saxon:doctype must be a dtd:doctype element", "SXCH0004", context);
                }
                StringBuilder sb = new StringBuilder("<!DOCTYPE ").Append(att(doctype, "name"));
                externalId(sb, doctype);
                string subset = "";
                foreach (NodeInfo decl in doctype.children(NodeKindType.ELEMENT))
                {
                    // Each child element becomes one line of the internal subset. Text and other
                    // non-element children are ignored.
                    subset += "\n" + declaration(decl, context);
                }
                // Brackets are written only when there is at least one declaration. For example,
                // name="html" with no children gives "<!DOCTYPE html>\n".
                return new StringValue(sb.Append(subset.Length == 0 ? "" : " [" + subset + "\n]").Append(">\n").ToString());
            }

            private static string declaration(NodeInfo decl, XPathContext context)
            {
                StringBuilder sb = new StringBuilder();
                if (isDtd(decl, "element"))
                {
                    sb.Append("<!ELEMENT ").Append(att(decl, "name")).Append(' ').Append(att(decl, "content"));
                }
                else if (isDtd(decl, "attlist"))
                {
                    sb.Append("<!ATTLIST ").Append(att(decl, "element"));
                    foreach (NodeInfo a in decl.children(NodeKindType.ELEMENT))
                    {
                        sb.Append("\n  ").Append(att(a, "name")).Append(' ').Append(att(a, "type")).Append(' ').Append(att(a, "value"));
                    }
                }
                else if (isDtd(decl, "entity"))
                {
                    string p = att(decl, "parameter");
                    // The values yes, true and 1 all mark a parameter entity, which adds "% "
                    // before the name.
                    sb.Append("<!ENTITY ").Append(p == "yes" || p == "true" || p == "1" ? "% " : "").Append(att(decl, "name"));
                    // With no system or public attribute the entity is internal, and its content
                    // is written as the quoted replacement text.
                    if (att(decl, "system") == null && att(decl, "public") == null)
                    {
                        string value = decl.getStringValue();
                        // A value containing a double quote is written between single quotes.
                        char q = value.Contains('"') ? '\'' : '"';
                        sb.Append(' ').Append(q).Append(value).Append(q);
                    }
                    externalId(sb, decl);
                    // NDATA follows the external identifier.
                    if (att(decl, "notation") != null)
                    {
                        sb.Append(" NDATA ").Append(att(decl, "notation"));
                    }
                }
                else if (isDtd(decl, "notation"))
                {
                    sb.Append("<!NOTATION ").Append(att(decl, "name"));
                    externalId(sb, decl);
                }
                else
                {
                    // Any element other than the four DTD declaration kinds raises SXCH0004.
                    throw new XPathException("Element " + decl.getDisplayName() + " is not allowed in a dtd:doctype", "SXCH0004", context);
                }
                return sb.Append('>').ToString();
            }

            private static void externalId(StringBuilder sb, NodeInfo e)
            {
                string system = att(e, "system"), pub = att(e, "public");
                // public takes precedence, and system then follows as an optional second literal.
                // For example, public="p" system="s" gives PUBLIC "p" "s".
                if (pub != null)
                {
                    sb.Append(" PUBLIC \"").Append(pub).Append('"').Append(system == null ? "" : " \"" + system + "\"");
                }
                else if (system != null)
                {
                    sb.Append(" SYSTEM \"").Append(system).Append('"');
                }
            }

            /// <summary>
            /// Only elements in the dtd namespace match, whatever prefix they use.
            /// </summary>
            private static bool isDtd(NodeInfo e, string local) => e.getNodeKind() == Type.ELEMENT && e.getNamespaceUri().Equals(DTD) && e.getLocalPart() == local;

            /// <summary>
            /// Returns null for an absent attribute, which the checks above rely on.
            /// </summary>
            private static string att(NodeInfo e, string name) => e.getAttributeValue(NamespaceUri.NULL, name);
        }
    }
}
