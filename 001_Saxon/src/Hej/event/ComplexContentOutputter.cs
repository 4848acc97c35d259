namespace Saxon.Hej.@event
{
    using System.Collections.Generic;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// An outputter that turns a stream of decomposed events (start tag, then namespaces and
    /// attributes, then content) and appended items into the composed events of a Receiver. It
    /// applies the rules of constructing complex content: attributes and namespaces only before
    /// child content, later attributes replacing earlier ones of the same name, namespace fixup of
    /// element and attribute names, adjacent atomic values separated by a space, and attribute
    /// and namespace nodes appended to the element being built.
    /// </summary>
    public class ComplexContentOutputter : Outputter
    {
        /// <summary>
        /// These are node kind codes as returned by getNodeKind().
        /// </summary>
        private const int ATTRIBUTE_NODE = 2;
        private const int NAMESPACE_NODE = 13;

        private readonly Receiver nextReceiver;
        private NodeName pendingStartTag;
        private SchemaType pendingType;
        private Location pendingLocation;
        private int pendingProperties;
        private readonly List<AttributeInfo> pendingAttributes = new List<AttributeInfo>();
        private NamespaceMap pendingNamespaces;
        private readonly HashSet<string> declaredPrefixes = new HashSet<string>();
        /// <summary>
        /// One entry per open element or document. inScope holds the namespaces its content
        /// inherits; isElement is true for an element and false for a document. The two stacks are
        /// always pushed and popped together.
        /// </summary>
        private readonly Stack<NamespaceMap> inScope = new Stack<NamespaceMap>();
        private readonly Stack<bool> isElement = new Stack<bool>();
        private bool previousAtomic = false;
        private Saxon.Api.HostLanguage hostLanguage = Saxon.Api.HostLanguage.XSLT;

        public ComplexContentOutputter(Receiver next)
        {
            nextReceiver = next;
            // Host language comes from the pipeline when there is one; otherwise it stays XSLT.
            hostLanguage = next.getPipelineConfiguration()?.getHostLanguage() ?? hostLanguage;
        }

        public Receiver getReceiver() => nextReceiver;

        private bool untypingCopies;

        /// <summary>Copy the nodes appended without their type annotations, as validation="strip" asks; returns this outputter.</summary>
        public ComplexContentOutputter untypeCopies()
        {
            untypingCopies = true;
            return this;
        }

        public bool isUntypingCopies() => untypingCopies;

        /// <summary>The language whose error codes are used for construction errors: XSLT's, or else XQuery's.</summary>
        public void setHostLanguage(Saxon.Api.HostLanguage language)
        {
            hostLanguage = language;
        }

        private string code(string xslt, string xquery) => hostLanguage == Saxon.Api.HostLanguage.XSLT ? xslt : xquery;

        public void setPipelineConfiguration(PipelineConfiguration pipe) => nextReceiver.setPipelineConfiguration(pipe);
        public PipelineConfiguration getPipelineConfiguration() => nextReceiver.getPipelineConfiguration();
        public void setSystemId(string systemId) => nextReceiver.setSystemId(systemId);
        public string getSystemId() => nextReceiver.getSystemId();
        public void setUnparsedEntity(string name, string systemID, string publicID) => nextReceiver.setUnparsedEntity(name, systemID, publicID);
        public bool usesTypeAnnotations() => nextReceiver.usesTypeAnnotations();
        public bool handlesAppend() => true;

        public void open()
        {
            nextReceiver.open();
            previousAtomic = false;
        }

        public void close()
        {
            nextReceiver.close();
        }

        public void startDocument(int properties)
        {
            // A pending start tag is ended first, so a nested document's content goes inside that
            // element.
            startContent();
            // Only the outermost document is passed on. A document started inside an element or
            // another document adds only its content.
            if (isElement.Count == 0)
            {
                nextReceiver.startDocument(properties);
            }
            // A document level pushes false, so noParent reports a "parent is a document node"
            // error for an attribute at its top level.
            isElement.Push(false);
            inScope.Push(currentNamespaces());
            previousAtomic = false;
        }

        public void endDocument()
        {
            startContent();
            isElement.Pop();
            inScope.Pop();
            if (isElement.Count == 0)
            {
                nextReceiver.endDocument();
            }
            previousAtomic = false;
        }

        private NamespaceMap currentNamespaces() => inScope.Count == 0 ? NamespaceMap.emptyMap() : inScope.Peek();

        public void startElement(NodeName elemName, SchemaType typeCode, Location location, int properties)
        {
            startContent();
            pendingStartTag = elemName;
            pendingType = typeCode;
            pendingLocation = location;
            pendingProperties = properties;
            // Attributes and declared prefixes of the previous element are dropped. Namespaces
            // start from the inherited ones, so an inherited prefix can be rebound here.
            pendingAttributes.Clear();
            declaredPrefixes.Clear();
            pendingNamespaces = currentNamespaces();
            previousAtomic = false;
        }

        public void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            startElement(elemName, type, location, properties);
            foreach (NamespaceBinding ns in namespaces)
            {
                @namespace(ns.getPrefix(), ns.getNamespaceUri(), properties);
            }
            foreach (AttributeInfo att in attributes)
            {
                attribute(att.getNodeName(), att.getType(), att.getValue(), att.getLocation(), att.getProperties());
            }
        }

        /// <summary>Declare a namespace on the element being started (the empty URI undeclares the default namespace).</summary>
        public void @namespace(string prefix, NamespaceUri namespaceUri, int properties)
        {
            // Namespaces are accepted only between startElement and startContent.
            if (pendingStartTag == null)
            {
                throw noParent("a namespace node");
            }
            // The xml prefix is fixed, so declarations of it are ignored whatever their URI.
            if (prefix == "xml")
            {
                return;
            }
            NamespaceUri existing = pendingNamespaces.getNamespaceUri(prefix);
            // It is an error only if this same element has already declared the prefix with
            // another URI. The same binding twice is accepted, and an inherited prefix is simply
            // rebound.
            if (declaredPrefixes.Contains(prefix) && existing != null && !existing.Equals(namespaceUri))
            {
                throw new XPathException("Cannot create two namespace nodes with the same prefix mapped to different URIs (prefix=\"" +
                    prefix + "\", URIs=(\"" + existing + "\", \"" + namespaceUri + "\"))", code("XTDE0430", "XQDY0102"));
            }
            declaredPrefixes.Add(prefix);
            pendingNamespaces = pendingNamespaces.bind(prefix, namespaceUri);
        }

        public void namespaces(NamespaceBindingSet bindings, int properties)
        {
            foreach (NamespaceBinding ns in bindings)
            {
                @namespace(ns.getPrefix(), ns.getNamespaceUri(), properties);
            }
        }

        /// <summary>Add an attribute to the element being started, replacing any earlier attribute of the same name.</summary>
        public void attribute(NodeName attName, SimpleType typeCode, string value, Location location, int properties)
        {
            // When nothing is open and no start tag is pending, the attribute is a free-standing
            // item and goes on as an orphan node.
            if (pendingStartTag == null && isElement.Count == 0)
            {
                // an item of a raw result (no document is being built)
                tree.util.Orphan o = new tree.util.Orphan(getPipelineConfiguration().getConfiguration());
                o.setNodeKind(ATTRIBUTE_NODE);
                o.setNodeName(attName);
                o.setStringValue(StringView.of(value));
                o.setTypeAnnotation(typeCode);
                nextReceiver.append(o, location, properties);
                return;
            }
            if (pendingStartTag == null)
            {
                throw noParent("an attribute node");
            }
            // Linear search by name. A later attribute replaces the earlier one in its original
            // position, unless REJECT_DUPLICATES asks for XQDY0025 (the same code for both host
            // languages).
            for (int i = 0; i < pendingAttributes.Count; i++)
            {
                if (pendingAttributes[i].getNodeName().Equals(attName))
                {
                    if (ReceiverOption.contains(properties, ReceiverOption.REJECT_DUPLICATES))
                    {
                        throw new XPathException("Cannot create an element having two attributes with the same name: " +
                            attName.getDisplayName(), "XQDY0025");
                    }
                    pendingAttributes[i] = new AttributeInfo(attName, typeCode, value, location, properties);
                    return;
                }
            }
            pendingAttributes.Add(new AttributeInfo(attName, typeCode, value, location, properties));
        }

        private XPathException noParent(string what)
        {
            // The error depends on the innermost open level: none or a document means "parent is a
            // document node"; an element means its content has already started.
            if (isElement.Count == 0 || !isElement.Peek())
            {
                return new XPathException("Cannot create " + what + " whose parent is a document node", code("XTDE0420", "XPTY0004"));
            }
            return new XPathException("Cannot create " + what + " after creating children of the containing element", code("XTDE0410", "XQTY0024"));
        }

        /// <summary>End of the start tag: the pending element is passed on, with its names fixed up against its namespaces.</summary>
        public void startContent()
        {
            // This does nothing when no start tag is pending, so every content event can call it
            // first.
            if (pendingStartTag == null)
            {
                return;
            }
            NamespaceMap ns = pendingNamespaces;
            NodeName elemName = pendingStartTag;
            string prefix = elemName.getPrefix();
            NamespaceUri uri = elemName.getNamespaceUri();
            NamespaceUri bound = ns.getURIForPrefix(prefix, true);
            if (!uri.Equals(bound))
            {
                // If this element declared the prefix explicitly, or the name has no prefix and no
                // namespace, the declaration is kept. A no-namespace element undeclares the
                // default namespace; otherwise the element is renamed. Example: {urn:a}p:x, with p
                // declared here as urn:b, becomes p_1:x with p_1 bound to urn:a.
                if (declaredPrefixes.Contains(prefix) || prefix.Length == 0 && uri.isEmpty())
                {
                    if (uri.isEmpty())
                    {
                        ns = ns.remove("");
                    }
                    else
                    {
                        prefix = newPrefix(prefix, ns);
                        elemName = new FingerprintedQName(prefix, uri, elemName.getLocalPart());
                        ns = ns.put(prefix, uri);
                    }
                }
                else
                {
                    // Otherwise the element's own prefix is bound, overriding any inherited
                    // binding.
                    ns = ns.bind(prefix, uri);
                }
            }
            List<AttributeInfo> atts = new List<AttributeInfo>(pendingAttributes.Count);
            foreach (AttributeInfo att in pendingAttributes)
            {
                NodeName attName = att.getNodeName();
                NamespaceUri attUri = attName.getNamespaceUri();
                // Attributes in no namespace, or with the xml prefix, need no fixup.
                if (!attUri.isEmpty() && attName.getPrefix() != "xml")
                {
                    string p = attName.getPrefix();
                    // An unprefixed attribute is never in the default namespace, so a namespaced
                    // one always gets a prefix below.
                    NamespaceUri b = p.Length == 0 ? null : ns.getNamespaceUri(p);
                    // An unbound prefix is bound to the attribute's URI, and the attribute keeps
                    // its name.
                    if (b == null && p.Length > 0)
                    {
                        ns = ns.put(p, attUri);
                    }
                    else if (b == null || !b.Equals(attUri))
                    {
                        // For an unprefixed attribute, or a prefix already bound elsewhere, an
                        // existing prefix for the URI is reused, or a new one made from "ns" or
                        // the old prefix.
                        p = prefixFor(attUri, p.Length == 0 ? "ns" : p, ns);
                        ns = ns.put(p, attUri);
                        atts.Add(new AttributeInfo(new FingerprintedQName(p, attUri, attName.getLocalPart()),
                            att.getType(), att.getValue(), att.getLocation(), att.getProperties()));
                        continue;
                    }
                }
                atts.Add(att);
            }
            NodeName name = elemName;
            // Clearing the pending tag makes later startContent calls no-ops until the next
            // startElement.
            pendingStartTag = null;
            isElement.Push(true);
            // With DISINHERIT_NAMESPACES, children inherit nothing, though the element itself
            // still gets the full fixed-up map.
            inScope.Push(ReceiverOption.contains(pendingProperties, ReceiverOption.DISINHERIT_NAMESPACES) ? NamespaceMap.emptyMap() : ns);
            nextReceiver.startElement(name, pendingType, SmallAttributeMap.of(atts), ns, pendingLocation,
                pendingProperties | ReceiverOption.NAMESPACE_OK);
        }

        /// <summary>
        /// Any non-empty prefix already bound to the URI is reused. Failing that, the hint is used
        /// if it is unbound, or else a numbered variant of it.
        /// </summary>
        private static string prefixFor(NamespaceUri uri, string hint, NamespaceMap ns)
        {
            foreach (NamespaceBinding b in ns)
            {
                if (b.getPrefix().Length > 0 && b.getNamespaceUri().Equals(uri))
                {
                    return b.getPrefix();
                }
            }
            return ns.getNamespaceUri(hint) == null ? hint : newPrefix(hint, ns);
        }

        /// <summary>
        /// Returns the first stem_i, counting from 1, that is not bound; an empty prefix uses the
        /// stem "ns". Example: with p and p_1 bound, this returns p_2.
        /// </summary>
        private static string newPrefix(string prefix, NamespaceMap ns)
        {
            string stem = prefix.Length == 0 ? "ns" : prefix;
            for (int i = 1; ; i++)
            {
                string p = stem + "_" + i;
                if (ns.getNamespaceUri(p) == null)
                {
                    return p;
                }
            }
        }

        public void endElement()
        {
            // An element with no content still has its start tag passed on before its end.
            startContent();
            isElement.Pop();
            inScope.Pop();
            nextReceiver.endElement();
            previousAtomic = false;
        }

        public void characters(UnicodeString chars, Location location, int properties)
        {
            // The flag is reset even for empty text, so an empty text node between atomic values
            // suppresses the space. Example: 1, "", 2 gives "12".
            previousAtomic = false;
            // Empty text does not end the start tag, so attributes may still follow it.
            if (chars.length() == 0)
            {
                return;
            }
            startContent();
            nextReceiver.characters(chars, location, properties);
        }

        /// <summary>A consumer whose chunks become text content.</summary>
        public UniStringConsumer getStringReceiver(bool asTextNode, Location loc) => new TextConsumer(this, loc);

        private sealed class TextConsumer : UniStringConsumer
        {
            private readonly ComplexContentOutputter owner;
            private readonly Location loc;

            public TextConsumer(ComplexContentOutputter owner, Location loc)
            {
                this.owner = owner;
                this.loc = loc;
            }

            public UniStringConsumer accept(UnicodeString chars)
            {
                owner.characters(chars, loc, ReceiverOption.NONE);
                return this;
            }
        }

        public void processingInstruction(string name, UnicodeString data, Location location, int properties)
        {
            startContent();
            nextReceiver.processingInstruction(name, data, location, properties);
            previousAtomic = false;
        }

        public void comment(UnicodeString content, Location location, int properties)
        {
            startContent();
            nextReceiver.comment(content, location, properties);
            previousAtomic = false;
        }

        /// <summary>
        /// Append an item. Outside any element or document the item is passed on as it is. Inside,
        /// an atomic value becomes text (separated by a space from an atomic value just before
        /// it), an attribute or namespace node is added to the element being started, and any
        /// other item is passed on to the next receiver.
        /// </summary>
        public void append(Item item, Location location, int properties)
        {
            // At top level (nothing open and no start tag pending), every item passes through
            // unchanged, including atomic values and attribute nodes.
            bool topLevel = pendingStartTag == null && isElement.Count == 0;
            if (item is AtomicValue av && !topLevel)
            {
                if (previousAtomic)
                {
                    // Adjacent atomic values are separated by a single space marked SEPARATOR.
                    // Example: 1 then 2 gives "1 2".
                    characters(StringConstants.SINGLE_SPACE, location, ReceiverOption.SEPARATOR);
                }
                characters(av.getUnicodeStringValue(), location, ReceiverOption.NONE);
                previousAtomic = true;
                return;
            }
            if (item is NodeInfo node && node.getNodeKind() == ATTRIBUTE_NODE && !topLevel)
            {
                // The type annotation is kept only when it is a simple type and copies are not
                // being untyped; otherwise it is untypedAtomic.
                SimpleType type = (untypingCopies ? null : node.getSchemaType() as SimpleType) ?? BuiltInAtomicType.UNTYPED_ATOMIC;
                attribute(NameOfNode.makeName(node), type, node.getStringValue(), location, properties);
            }
            else if (item is NodeInfo ns && ns.getNodeKind() == NAMESPACE_NODE && !topLevel)
            {
                // A namespace node's local part is its prefix and its string value is its URI.
                @namespace(ns.getLocalPart(), NamespaceUri.of(ns.getStringValue()), properties);
            }
            else if (item is NodeInfo copied && !topLevel)
            {
                // copied through this outputter, so that its elements inherit the namespaces in scope here
                copied.copy(this, (untypingCopies ? 0 : CopyOptions.TYPE_ANNOTATIONS) | (ReceiverOption.contains(properties, ReceiverOption.ALL_NAMESPACES) ? CopyOptions.ALL_NAMESPACES : 0), location);
            }
            else
            {
                startContent();
                nextReceiver.append(item, location, properties);
            }
            // Any item other than an atomic value ends a run of atomic values.
            previousAtomic = false;
        }

        public void append(Item item)
        {
            // ALL_NAMESPACES is the default, so a node appended this way is copied with all its
            // namespaces.
            append(item, Loc.NONE, ReceiverOption.ALL_NAMESPACES);
        }
    }
}
