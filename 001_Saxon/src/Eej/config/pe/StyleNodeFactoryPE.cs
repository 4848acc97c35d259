/*
 * Builds stylesheet tree elements for XSLT compilation on top of the base StyleNodeFactory, adding
 * extension-instruction support and XSLT 4.0 element classes. When external functions are allowed,
 * each element in a non-XSLT namespace is offered to the ExtensionElementCreator that the
 * configuration holds for its namespace. An element produced that way is initialised here with its
 * namespaces, attributes, location and standard attributes. isElementAvailable uses the same
 * creators, so element construction and availability queries agree on which extension names exist.
 */
using System;
using Saxon.Eej.trans;
using Saxon.Eej.xsltextn;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr.accum;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Hej.tree.linked;
using Saxon.Hej.type;

namespace Saxon.Eej.config.pe
{
    public class StyleNodeFactoryPE : StyleNodeFactory, NodeFactory
    {
        protected internal bool allowExtensions;

        public StyleNodeFactoryPE(Configuration config, Compilation compilation) : base(config, compilation)
        {
            // Read once at construction; later changes to the configuration property do not affect
            // this factory.
            allowExtensions = config.getBooleanProperty(Saxon.Hej.lib.Feature<bool>.ALLOW_EXTERNAL_FUNCTIONS);
        }

        public override ElementImpl makeElementNode(NodeInfo parent, NodeName elementName, SchemaType elementType, bool isNilled,
                                   AttributeMap attlist, NamespaceMap namespaces, PipelineConfiguration pipe,
                                   Location location, int sequence)
        {
            // A child of the module root is a top-level declaration, which exempts saxon: elements
            // from the extension-prefix check below.
            bool isTopLevel = parent is XSLModuleRoot;
            // The base factory builds XSLT elements, every element when extensions are off, and
            // children of a DataElement.
            if (elementName.hasURI(NamespaceUri.XSLT) || !allowExtensions || parent is DataElement)
            {
                return base.makeElementNode(parent, elementName, elementType, isNilled, attlist, namespaces, pipe,
                                            location, sequence);
            }

            StyleElement instruction = null;
            NamespaceUri nsuri = elementName.getNamespaceUri();

            // The cast requires a ProfessionalConfiguration. The pattern binds a creator only when
            // one is registered for the namespace.
            if (((ProfessionalConfiguration)config).getExtensionElementCreator(nsuri) is {} tester)
            {
                string localName = elementName.getLocalPart();
                instruction = tester(localName);
            }
            // If there is no creator, or the creator does not know the local name, an ordinary
            // element is built instead; it is given this compilation when it is a StyleElement.
            if (instruction == null)
            {
                ElementImpl inst2 = base.makeElementNode(parent, elementName, elementType, isNilled, attlist, namespaces, pipe, location, sequence);
                if (inst2 is StyleElement)
                {
                    ((StyleElement)inst2).setCompilation(getCompilation());
                }
                return inst2;
            }

            string systemId = null;
            int lineNumber = -1;
            int columnNumber = -1;

            systemId = location.getSystemId();
            lineNumber = location.getLineNumber();
            columnNumber = location.getColumnNumber();

            string instructionName = elementName.getLocalPart();
            StyleElement e;
            if (allowExtensions)
            {
                e = instruction;
                e.setCompilation(getCompilation());
            }
            else
            {
                StyleElement inst2 = new AbsentExtensionElement();
                XmlProcessingIncident err = new XmlProcessingIncident("Extension instructions are disabled");
                inst2.setValidationError(err, StyleElement.OnFailure.REPORT_IF_INSTANTIATED);
                e = inst2;
            }
            // The created element is filled in from the arguments the base factory would receive:
            // namespaces, name, type, attributes, parent, sequence and location. Its standard XSLT
            // attributes are processed after that.
            e.setNamespaceMap(namespaces);
            e.initialise(elementName, elementType, attlist, parent, sequence);
            e.setLocation(systemId, lineNumber, columnNumber);
            e.processStandardAttributes(NamespaceUri.XSLT);

            if (nsuri.Equals(NamespaceUri.SAXON) && !isTopLevel && !e.isExtensionNamespace(NamespaceUri.SAXON))
            {
                // A saxon:xxx element will only be recognized as an extension element if forwards-compatibility
                // mode is enabled, or if the namespace http://saxon.sf.net/
                // is designated as an extension-element namespace. As a special case, it is
                // also recognized if appearing as an immediate child of xsl:stylesheet. This is
                // because the namespace needs to be declared one way or another, and therefore specifying it
                // as an [xsl:]extension-element-prefix is an acceptable way of declaring it. (We could have
                // used exclude-result-prefixes, but that seems perverse.)
                XmlProcessingIncident err = (XmlProcessingIncident) 
                    new XmlProcessingIncident("saxon:" + instructionName +
                            " is not being treated as an extension instruction because the namespace " +
                            " http://saxon.sf.net/" + " has not been declared in " +
                            "extension-element-prefixes", "SXWN9008", e).asWarning();
                // On this path the created instance is discarded: the SXWN9008 warning is reported
                // and an ordinary element is built instead.
                pipe.getErrorReporter().report(err);
                return base.makeElementNode(parent, elementName, elementType, isNilled, attlist, namespaces, pipe, location, sequence);
            }
            return e;
        }

        /**
         * Create an XSLT element.
         * @param f the integer name-code identifying the element within the XSLT namespace
         * @param parent the parent node in the tree
         * @return the constructed element
         */

        protected internal override StyleElement makeXSLElement(int f, NodeImpl parent)
        {
            // Only at an XSLT version of 40 or above do the listed name codes map to these
            // classes; for example, code 209 gives XSLSwitch. Other codes, and lower versions, use
            // the base factory.
            if (getCompilation().getCompilerInfo().getXsltVersion() >= 40)
            {
                switch (f)
                {
                    case 134: return new XSLArray();
                    case 135: return new XSLArrayMember();
                    case 200: return new XSLRecord();
                    case 202: return new XSLSelect();
                    case 211: return new XSLValueOf();
                    case 209: return new XSLSwitch();
                    default: return base.makeXSLElement(f, parent);
                }
            }
            else
            {
                return base.makeXSLElement(f, parent);
            }
        }
        
        public override bool isElementAvailable(NamespaceUri uri, string localName, bool instructionsOnly)
        {
            // The base factory answers for standard elements before any extension lookup.
            if (base.isElementAvailable(uri, localName, instructionsOnly))
            {
                return true;
            }
            if (!allowExtensions)
            {
                return false;
            }
            if (((ProfessionalConfiguration)config).getExtensionElementCreator(uri) is {} creator)
            {
                // Availability is tested by actually creating an element, and a creator that
                // throws counts as unavailable. With instructionsOnly set, the element must also
                // report itself as an instruction.
                try
                {
                    // A creator returns null for a name it does not know.
                    StyleElement inst = creator(localName);
                    return inst != null && (!instructionsOnly || inst.isInstruction());
                }
                catch (Exception) {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public override AccumulatorRegistry makeAccumulatorManager()
        {
            // Returns a new registry on every call; the factory caches nothing.
            return new AccumulatorRegistry();
        }

    }
}
