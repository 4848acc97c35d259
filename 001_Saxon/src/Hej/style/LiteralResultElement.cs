namespace Saxon.Hej.style
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.tree.linked;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// A literal result element: an element constructed with the same name, its attributes (attribute
    /// value templates), the namespaces in scope less the excluded ones, and the content given by
    /// its children.
    /// </summary>
    public class LiteralResultElement : StyleElement
    {
        private readonly List<(NodeName, Expression)> attributeList = new List<(NodeName, Expression)>();
        private bool inheritNamespaces = true;
        private string validationAtt, typeAtt;
        private int validation;
        private SchemaType schemaType;
        private List<StructuredQName> attributeSets;

        public override bool isInstruction() => true;

        protected internal override bool mayContainSequenceConstructor() => true;

        public override bool isInXsltNamespace() => false;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName name = att.getNodeName();
                // Attributes in the XSLT namespace are directives to the processor and never
                // become attributes of the result element.
                if (name.hasURI(NamespaceUri.XSLT))
                {
                    switch (name.getLocalPart())
                    {
                        case "use-attribute-sets":
                            attributeSets = new List<StructuredQName>();
                            // A null separator splits on any whitespace, and empty entries are
                            // dropped. An empty or all-space value gives an empty list, not null.
                            foreach (string s in Whitespace.trim(att.getValue()).Split((char[])null, global::System.StringSplitOptions.RemoveEmptyEntries))
                            {
                                attributeSets.Add(makeQName(s, "XTSE0710", name.getDisplayName()));
                            }
                            break;
                        case "inherit-namespaces":
                            inheritNamespaces = processBooleanAttribute(name.getDisplayName(), att.getValue());
                            break;
                        case "validation": validationAtt = att.getValue(); break;
                        case "type": typeAtt = att.getValue(); break;
                        // These standard attributes are read by processStandardAttributes, which
                        // the node factory calls with the XSLT namespace for non-XSLT elements.
                        case "version": case "exclude-result-prefixes": case "extension-element-prefixes": case "xpath-default-namespace":
                        case "default-collation": case "use-when": case "expand-text": case "default-mode": case "default-validation":
                            break;
                        default:
                            compileError("Unknown XSLT attribute " + name.getDisplayName() + " on a literal result element", "XTSE0805");
                            break;
                    }
                }
                else
                {
                    string value = att.getValue();
                    // Only values containing a brace are parsed as attribute value templates; a
                    // lone '}' also goes to the template parser. Any other value becomes a fixed
                    // string literal.
                    attributeList.Add((name, value.IndexOf('{') >= 0 || value.IndexOf('}') >= 0 ? makeAttributeValueTemplate(value, att) : new StringLiteral(value)));
                }
            }
            // This runs after the loop, so validation and type are both seen whatever order they
            // were written in.
            validation = XSLElement.validationAction(this, validationAtt, typeAtt, out schemaType);
        }

        public override void validate(ComponentDeclaration decl)
        {
            for (int i = 0; i < attributeList.Count; i++)
            {
                // Each value is type-checked under its attribute name. The tuple is rebuilt
                // because list elements are value tuples.
                attributeList[i] = (attributeList[i].Item1, typeCheck(attributeList[i].Item1.getDisplayName(), attributeList[i].Item2));
            }
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            PrincipalStylesheetModule psm = getPrincipalStylesheetModule();
            NamespaceMap active = NamespaceMap.emptyMap();
            foreach (NamespaceBinding b in getAllNamespaces())
            {
                // Excluded namespaces are dropped, except the binding that matches the element's
                // own prefix and URI, which its name needs.
                if (!isExcludedNamespace(b.getNamespaceUri()) || b.getPrefix() == getPrefix() && b.getNamespaceUri().Equals(getNamespaceUri()))
                {
                    var alias = psm.getNamespaceAlias(b.getNamespaceUri());
                    // An aliased namespace is output under the alias prefix and URI. An alias to
                    // the empty URI drops the binding altogether.
                    active = alias == null ? active.put(b.getPrefix(), b.getNamespaceUri()) : alias.Value.uri.isEmpty() ? active : active.put(alias.Value.prefix, alias.Value.uri);
                }
            }
            List<Expression> content = new List<Expression>();
            // Attribute sets come first, so the element's own attributes, added after them, take
            // precedence over same-named ones from the sets.
            if (attributeSets != null)
            {
                content.AddRange(XSLAttributeSet.makeUseAttributeSets(this, attributeSets));
            }
            foreach ((NodeName name, Expression value) in attributeList)
            {
                // A prefixed attribute whose prefix is not bound among the kept namespaces, for
                // example because it was excluded, gets its binding added back.
                if (!name.hasURI(NamespaceUri.NULL) && active.getURIForPrefix(name.getPrefix(), false) == null)
                {
                    active = active.put(name.getPrefix(), name.getNamespaceUri());
                }
                FixedAttribute fa = new FixedAttribute(aliased(name, true), value);
                fa.setLocation(allocateLocation());
                content.Add(fa);
            }
            // The children come after every attribute instruction.
            content.Add(compileSequenceConstructor(exec, decl, false));
            FixedElement fe = new FixedElement(aliased(getNodeName(), false), active, inheritNamespaces, Block.makeBlock(content));
            fe.setValidationAction(validation, schemaType);
            return fe;
        }

        /// <summary>The name, in the namespace (and with the prefix) of its namespace alias if it has one.</summary>
        private NodeName aliased(NodeName name, bool attribute)
        {
            // An unprefixed attribute stays in no namespace, so an alias for the default namespace
            // is never applied to it.
            var alias = attribute && name.hasURI(NamespaceUri.NULL) ? null : getPrincipalStylesheetModule().getNamespaceAlias(name.getNamespaceUri());
            return alias == null ? new FingerprintedQName(name.getPrefix(), name.getNamespaceUri(), name.getLocalPart())
                : new FingerprintedQName(alias.Value.prefix, alias.Value.uri, name.getLocalPart());
        }

        /// <summary>
        /// Turn a simplified stylesheet (this element, with an xsl:version attribute, as the root) into
        /// an xsl:stylesheet with one template rule matching "/" whose body is this element.
        /// </summary>
        public XSLModuleRoot makeStylesheet(Compilation compilation)
        {
            string version = getAttributeValue(NamespaceUri.XSLT, "version");
            if (version == null)
            {
                compileError("A literal result element used as the stylesheet must have an xsl:version attribute", "XTSE0150");
                return null;
            }
            LinkedTreeBuilder b = new LinkedTreeBuilder(getConfiguration().makePipelineConfiguration(), Durability.LASTING);
            b.setNodeFactory(compilation.makeStyleNodeFactory());
            // Line numbering keeps source positions for errors in the copied body.
            b.setLineNumbering(true);
            b.setSystemId(getSystemId());
            Loc loc = new Loc(getSystemId(), getLineNumber(), getColumnNumber());
            // The xsl prefix is bound for the generated wrapper elements; the element's own
            // bindings are kept.
            NamespaceMap ns = getAllNamespaces().put("xsl", NamespaceUri.XSLT);
            AttributeInfo att(string name, string value) => new AttributeInfo(new NoNamespaceName(name), BuiltInAtomicType.UNTYPED_ATOMIC, value, loc, ReceiverOption.NONE);
            b.open();
            b.startDocument(ReceiverOption.NONE);
            b.startElement(new FingerprintedQName("xsl", NamespaceUri.XSLT, "stylesheet"), Untyped.INSTANCE,
                SmallAttributeMap.of(new List<AttributeInfo> { att("version", version) }), ns, loc, ReceiverOption.NONE);
            b.startElement(new FingerprintedQName("xsl", NamespaceUri.XSLT, "template"), Untyped.INSTANCE,
                SmallAttributeMap.of(new List<AttributeInfo> { att("match", "/") }), ns, loc, ReceiverOption.NONE);
            ((NodeInfo)this).copy(b, CopyOptions.ALL_NAMESPACES, loc);
            b.endElement();
            b.endElement();
            b.endDocument();
            b.close();
            // If the document element is not an XSLModuleRoot, the result is null.
            return ((DocumentImpl)b.getCurrentRoot()).getDocumentElement() as XSLModuleRoot;
        }
    }
}
