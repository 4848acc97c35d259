using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.validate
{
    /// <summary>
    ///  The InSituValidator is used to validate an existing tree against a schema.
    ///  This validator takes an existing tree (supplied as an object implementing the NodeInfo
    ///  interface), and validates all the nodes in this tree against a schema, optionally
    ///  supplying type annotations. This is used when a node in an existing tree is copied,
    ///  with validation="strict" or validation="lax".
    /// </summary>
    public class InSituValidator
    {

        private readonly MutableNodeInfo root;
        /// <summary>
        /// A ring of 16 slots that pairs each copied element with the validator's event for it,
        /// through the element counter carried in the location.
        /// </summary>
        private readonly MutableNodeInfo[] nodeBuffer = new MutableNodeInfo[16];
        private readonly int validationMode;

        private readonly Schema schema;


        /// <summary>
        /// Create a InSituValidator.
        /// </summary>
        /// <param name="root">The root of the tree to be validated</param>
        /// <param name="schema">the schema to be used for validation.
        /// It will be rejected if it is not compiled for this
        /// configuration, or if there is no element declaration annotating the root node.
        /// If the schema has been redefined, then the redefinition will be taken into account.</param>
        /// <param name="validationMode">The validation mode to be used</param>
        public InSituValidator(MutableNodeInfo root, Schema schema, int validationMode)
        {
            this.root = root;
            this.schema = schema;
            this.validationMode = validationMode;
        }

        /// <summary>Validate the subtree that was submitted in the constructor.</summary>
        /// <exception cref="ValidationException">if the tree is invalid.
        /// The nature of the failure is notified to the ErrorListener
        /// before this exception is thrown</exception>
        public void validate()
        {
            PipelineConfiguration pipe = root.getConfiguration().makePipelineConfiguration();
            pipe.setHostLanguage(Saxon.Api.HostLanguage.XML_SCHEMA);
            SequenceReceiver nodeUpdater = new NodeUpdater(nodeBuffer, pipe);
            ParseOptions options = new ParseOptions()
              .withSchemaValidationMode(validationMode)
              .withSpaceStrippingRule(null);
            Receiver schemaValidator;
            if (root.getNodeKind() == Type.DOCUMENT)
            {
                schemaValidator = schema.getDocumentValidator(
                    nodeUpdater, root.getSystemId(), options, null);
            }
            else
            {
                options = options.withTopLevelElement(NameOfNode.makeName(root).getStructuredQName());
                schemaValidator = schema.getElementValidator(nodeUpdater, options, Loc.NONE);
            }

            NodeCounter counter = new NodeCounter(nodeBuffer);
            // Every element copied out of the tree is recorded, so its validated annotation can be
            // written back to the same node.
            pipe.setCopyInformee(counter.notifyElementNode);

            // Copying the tree into the validator drives the whole pass. The option value 2 is
            // passed to copy unchanged.
            root.copy(schemaValidator, 2, Loc.NONE);
        }

        private class NodeCounter : CopyInformee
        {

            internal int counter = 0;

            private readonly MutableNodeInfo[] nodeBuffer;

            public NodeCounter(MutableNodeInfo[] nodeBuffer)
            {
                this.nodeBuffer = nodeBuffer;
            }

            public object notifyElementNode(NodeInfo element)
            {
                // The element count modulo 16 picks the slot. This works only if the updater's
                // event for an element arrives before 16 more elements have been copied.
                nodeBuffer[counter % 16] = (MutableNodeInfo)element;
                // The element count is passed as the line number, which is how NodeUpdater finds
                // the node again. The column value is a fixed marker.
                return new Loc(element.getSystemId(), counter++, 998877);

            }
        }

        private class NodeUpdater : ProxyReceiver
        {
            private MutableNodeInfo currentElement;

            private readonly MutableNodeInfo[] nodeBuffer;

            public NodeUpdater(MutableNodeInfo[] nodeBuffer, PipelineConfiguration pipe) : base(new Sink(pipe))
            {
                this.nodeBuffer = nodeBuffer;
            }

            public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes,
                NamespaceMap namespaces, Location location, int properties)
            {
                // The counter is recovered from the line number to find the node whose start event
                // this is.
                MutableNodeInfo node = nodeBuffer[location.getLineNumber() % 16];
                node.setTypeAnnotation(type);
                currentElement = node;
                // The attributes are replaced with their validated form, which may include
                // defaulted attributes and type annotations.
                node.setAttributes(attributes);
            }


            public override void characters(UnicodeString chars, Location locationId, int properties)
            {
                // Text flagged with option 8 is added as a new child of the current element, so
                // defaulted content becomes part of the tree.
                if (ReceiverOption.contains(properties, 8))
                {
                    Orphan temp = new Orphan(getConfiguration());
                    temp.setNodeKind(Type.TEXT);
                    temp.setStringValue(chars.tidy());
                    currentElement.insertChildren(new NodeInfo[] { temp }, true, true);
                }
                base.characters(chars, locationId, properties);
            }

            public override bool usesTypeAnnotations()
            {
                return true;
            }
        }

    }

}
