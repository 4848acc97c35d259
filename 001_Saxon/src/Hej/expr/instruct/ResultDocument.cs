namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using Saxon.Ejavax.xml.transform.stream;
    using Saxon.Hej.@event;
    using Saxon.Hej.serialize;
    using Saxon.Hej.trans;

    /// <summary>
    /// xsl:result-document: the content is built as a document and written to a secondary result,
    /// identified by the href resolved against the base output URI, through the controller's
    /// result document resolver or else a serializer writing the file.
    /// </summary>
    public class ResultDocument : Instruction
    {
        private readonly Operand hrefOp;
        private readonly Operand contentOp;
        private readonly SerializationProperties serializationProperties;
        private int validation = lib.Validation.STRIP;
        private type.SchemaType schemaType;

        /// <summary>A secondary result; href null or "" means the base output URI itself.</summary>
        public ResultDocument(Expression href, Expression content, SerializationProperties serializationProperties)
        {
            hrefOp = new Operand(this, href ?? new StringLiteral(""), OperandRole.SINGLE_ATOMIC);
            contentOp = new Operand(this, content, OperandRole.SAME_FOCUS_ACTION);
            this.serializationProperties = serializationProperties ?? new SerializationProperties();
        }

        public override string getExpressionName() => "resultDoc";

        /// <summary>Export the href and content, then each serialization property as a property element.</summary>
        public override void export(Saxon.Hej.trace.ExpressionPresenter @out)
        {
            @out.startElement(getExpressionName(), this);
            @out.setChildRole("href");
            hrefOp.getChildExpression().export(@out);
            @out.setChildRole("content");
            contentOp.getChildExpression().export(@out);
            Saxon.Ejava.util.Properties props = serializationProperties.getProperties();
            foreach (string name in props.stringPropertyNames())
            {
                @out.startElement("property");
                @out.emitAttribute("name", name);
                @out.emitAttribute("value", props.getProperty(name));
                @out.endElement();
            }
            @out.endElement();
        }

        /// <summary>
        /// Add to the properties the serialization parameters written as attributes of an xsl:output element
        /// (other than its name): lists of element names and a prefixed method become Clark names, and an
        /// attribute in a namespace gives a property named {uri}local.
        /// </summary>
        public static void processXslOutputElement(om.NodeInfo element, Saxon.Ejava.util.Properties props, XPathContext context)
        {
            foreach (om.AttributeInfo att in element.attributes())
            {
                om.NodeName name = att.getNodeName();
                string local = name.getLocalPart(), value = att.getValue();
                if (!name.getNamespaceUri().isEmpty())
                {
                    props.setProperty("{" + name.getURI() + "}" + local, value);
                    continue;
                }
                if (local == "name")
                {
                    continue;
                }
                if (local == "cdata-section-elements" || local == "suppress-indentation" || (local == "method" && value.Contains(":")))
                {
                    List<string> names = new List<string>();
                    foreach (string token in value.Split(new[] { ' ', '\t', '\r', '\n' }, global::System.StringSplitOptions.RemoveEmptyEntries))
                    {
                        names.Add(om.StructuredQName.fromLexicalQName(token, true, 1, element.getAllNamespaces()).getClarkName());
                    }
                    value = string.Join(" ", names);
                }
                props.setProperty(local, value);
            }
        }

        public override string getStreamerName() => "ResultDocument";

        public Expression getHref() => hrefOp.getChildExpression();

        public Expression getContentExpression() => contentOp.getChildExpression();

        public SerializationProperties getSerializationProperties() => serializationProperties;

        /// <summary>The validation mode of the result document, and the type to validate it against, if any.</summary>
        public void setValidationAction(int action, type.SchemaType type)
        {
            validation = action;
            schemaType = type;
        }

        public override IEnumerable<Operand> operands() => operandList(hrefOp, contentOp);

        protected internal override int computeCardinality() => StaticProperty.EMPTY;

        public override void process(Outputter output, XPathContext context)
        {
            Outputter cco = processLeft(context, out string currentUri);
            XPathContextMajor c2 = context.newContext();
            c2.setCurrentOutputUri(currentUri);
            getContentExpression().process(cco, c2);
            cco.endDocument();
            cco.close();
        }

        /// <summary>Open the result document: resolve the href, open the destination and start the document, which the caller then writes and closes.</summary>
        public Outputter processLeft(XPathContext context) => processLeft(context, out _);

        /// <summary>Open the result document, giving the absolute URI it is written to (the current output URI of its content).</summary>
        public Outputter processLeft(XPathContext context, out string uri)
        {
            if (context.getTemporaryOutputState() != 0)
            {
                throw new XPathException("Cannot execute xsl:result-document while evaluating a variable or function", "XTDE1480", getLocation());
            }
            XsltController controller = context.getController() as XsltController
                ?? throw new XPathException("xsl:result-document is available only in XSLT", "XTDE1480", getLocation());
            string href = getHref().evaluateAsString(context).ToString();
            string baseUri = controller.getBaseOutputURI() ?? getRetainedStaticContext()?.getStaticBaseUriString();
            uri = href;
            if (baseUri != null && System.Uri.TryCreate(baseUri, System.UriKind.Absolute, out System.Uri b))
            {
                if (!System.Uri.TryCreate(b, href, out System.Uri resolved))
                {
                    throw new XPathException("Invalid href for xsl:result-document: " + href, "XTDE1460", getLocation());
                }
                uri = resolved.ToString();
            }
            controller.checkUniqueOutputDestination(uri);
            Receiver r = controller.getResultDocumentResolver()?.resolve(context, href, baseUri, serializationProperties)
                ?? context.getConfiguration().getSerializerFactory().getReceiver(new StreamResult(uri), serializationProperties, controller.makePipelineConfiguration());
            Outputter cco = ParentNodeConstructor.validating(new ComplexContentOutputter(r), this, validation, schemaType, null, uri);
            cco.open();
            cco.startDocument(ReceiverOption.NONE);
            return cco;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            ResultDocument d = new ResultDocument(getHref().copy(rebindings), getContentExpression().copy(rebindings), serializationProperties);
            d.setValidationAction(validation, schemaType);
            ExpressionTool.copyLocationInfo(this, d);
            return d;
        }
    }
}
