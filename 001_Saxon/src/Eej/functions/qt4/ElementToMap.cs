using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.map;
using KeyValuePair = Saxon.Hej.ma.map.KeyValuePair;
using Saxon.Hej.om;
using Saxon.Hej.pattern.nodetest;
using Saxon.Hej.query;
using Saxon.Hej.serialize;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Saxon.Hej.value;
using Saxon.Hej.z;
using Saxon.Impl.DataModel;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.functions.qt4
{
    /// <summary>
    /// Implements the function element-to-map(), which converts an element node to a map
    /// suitable for serialization as JSON.
    /// </summary>
    public class ElementToMap : SystemFunction
    {
        /// <summary>
        /// Filled once by the static constructor: declares "attribute-marker" (default "@"),
        /// "name-format" (one of local, lexical, eqname, default) and "plan" (default empty map),
        /// which call uses to validate the supplied options map.
        /// </summary>
        public static OptionsParameter OPTION_DETAILS;
        /// <summary>
        /// Raised by the content checks and the list formatter when a plan's layout cannot
        /// represent an element; processElement catches only this type to fall back to the "*"
        /// formatter, and rethrows it when there is no such formatter.
        /// </summary>
        private class UnsuitablePlanException : XPathException
        {
            public UnsuitablePlanException(string message) : base(message, "FOJS0008")
            {
            }
        }
        /// <summary>
        /// Returns a map with one entry, element name to converted value, or null when the element
        /// is to be dropped; callers skip null results.
        /// </summary>
        private delegate MapItem ElementFormatter(NodeInfo element, ConversionContext cc);
        /// <summary>
        /// Per-call state, created fresh in call and threaded through every formatter and recursive
        /// processElement call.
        /// </summary>
        private class ConversionContext
        {
            public Configuration config;
            public Schema schema;
            /// <summary>
            /// Keyed by the name fingerprint of an element that has a plan entry; the key -1 holds
            /// the formatter for the plan's "*" entry.
            /// </summary>
            public IntHashMap<ElementFormatter> layoutMap = new IntHashMap<ElementFormatter>();
            public NameFormat nameFormat = NameFormat.DEFAULT;
            /// <summary>
            /// Prefixed to every attribute key built by makeName; replaced by the
            /// "attribute-marker" option when options are given.
            /// </summary>
            public string attributeMarker = "@";
            /// <summary>
            /// Top entry is the name of the element whose content is currently being built; call
            /// pushes a no-namespace sentinel first so Peek has an entry even for the outermost
            /// element.
            /// </summary>
            public Stack<StructuredQName> elementNameStack = new Stack<StructuredQName>();
            /// <summary>
            /// Fingerprints from plan entries with a "type" of boolean or numeric; consulted by
            /// makeSimpleContent only for nodes that carry no usable type annotation.
            /// </summary>
            public IntHashSet booleanAttributes = new IntHashSet();
            public IntHashSet numericAttributes = new IntHashSet();
            public IntHashSet booleanElements = new IntHashSet();
            public IntHashSet numericElements = new IntHashSet();

            /**
             * Make a textual name for a node within a JSON or XML map, taking into account the chosen
             * representation of names used in result map keys
             *
             * @param node the element or attribute node whose name is required
             * @return the formatted name
             */
            public string makeName(NodeInfo node)
            {
                // Only attributes get the marker; element keys have no prefix.
                string marker = node.getNodeKind() == Type.ATTRIBUTE ? attributeMarker : "";
                // Attributes in the XML namespace keep their lexical name whatever the name
                // format.
                if (node.getNodeKind() == Type.ATTRIBUTE && node.getNamespaceUri() == NamespaceUri.XML) {
                    return marker + node.getDisplayName();            // always xml:lang
                }
                switch (nameFormat)
                {
                    case NameFormat.LOCAL:
                        return marker + node.getLocalPart();
                    case NameFormat.LEXICAL:
                        return marker + node.getDisplayName();
                    case NameFormat.EQNAME:
                        return marker + (node.getNamespaceUri() == NamespaceUri.NULL
                            ? node.getLocalPart()
                            : node.getQName().getEQName());
                    // An attribute in no namespace, or any node in the same namespace as the name
                    // on top of the stack, gets its local name; anything else gets Q{uri}local.
                    // Because && binds tighter than ||, the no-namespace test applies only to
                    // attributes. Formatters pop their own name before naming themselves, so for
                    // an element the comparison is with its parent, e.g. a child in namespace
                    // "urn:a" under a parent in "urn:a" gives "item", but under a no-namespace
                    // parent gives "Q{urn:a}item".
                    default: // e.g. NameFormat.DEFAULT
                        return marker + (node.getNodeKind() == Type.ATTRIBUTE && node.getNamespaceUri() == NamespaceUri.NULL
                                || node.getNamespaceUri() == elementNameStack.Peek().getNamespaceUri()
                            ? node.getLocalPart()
                            : node.getQName().getEQName());
                }
            }

            /**
             * Make a simple content value from a text, attribute, or element node, allowing the type
             * to be associated with the node itself or with the element or attribute on which it
             * appears. The universal fallback is to supply the string value of the node if the
             * node is untyped (even if the underlying XML Schema type is a type such as xs:date, that
             * has no corresponding type in JSON).
             *
             * @param node the text, attribute, or element node whose simple content is required
             * @return the simple content (also known as atomized value) of the node, wrapped appropriately
             * in a JSON node
             */
            public GroundedValue makeSimpleContent(NodeInfo node)
            {
                // A simple type, or the content type of a complex type with simple content, gives
                // the type used below; other complex types leave simpleType null.
                SchemaType type = node.getSchemaType();
                SimpleType simpleType = null;
                if (type.isSimpleType()) {
                    simpleType = (SimpleType)type;
                } else if (type.isComplexType() && ((ComplexType)type).isSimpleContent()) {
                    simpleType = ((ComplexType)type).getSimpleContentType();
                }
                // Type hints from the plan apply only when the node is unannotated; the boolean
                // set is checked before the numeric one, so a fingerprint in both is treated as
                // boolean. Example: an untyped attribute count="12" listed as numeric gives the
                // number 12 instead of the string "12".
                if (simpleType == null || simpleType == BuiltInAtomicType.UNTYPED_ATOMIC) {
                    // we have no type information, but it may be known at the level of the parent node,
                    // depending on the plan in use
                    if (node.getNodeKind() == Type.ATTRIBUTE) {
                        if (booleanAttributes.contains(node.getFingerprint())) {
                            return ElementToMap.tryBoolean(node);
                        } else if (numericAttributes.contains(node.getFingerprint())) {
                            return ElementToMap.tryNumeric(node);
                        }
                    } else if (node.getNodeKind() == Type.ELEMENT) {
                        if (booleanElements.contains(node.getFingerprint())) {
                            return ElementToMap.tryBoolean(node);
                        } else if (numericElements.contains(node.getFingerprint())) {
                            return ElementToMap.tryNumeric(node);
                        }
                    }
                }

                GroundedValue content;
                // List-typed content becomes an array of its atomic items, so it serializes as a
                // JSON array rather than a sequence.
                if (simpleType is ListType) {
                    try {
                        content = ImmArray.from((AtomicIterator)node.atomize().iterate());
                    } catch (XPathException) {
                        content = new StringValue(node.getStringValue());
                    }
                } else {
                    try {
                        // Non-list content is the atomized value, which for an untyped node is its
                        // untyped atomic string value.
                        content = node.atomize();
                    } catch (XPathException) {
                        content = new StringValue(node.getStringValue());
                    }
                }
                return content;
            }
        }
        /// <summary>
        /// Selects how makeName spells element and attribute keys; DEFAULT is used when no
        /// name-format option is given.
        /// </summary>
        public enum NameFormat {
            LEXICAL,
            LOCAL,
            DEFAULT,
            EQNAME
        }
        /// <summary>
        /// Flag bits kept above bit 20 so they can share one int with a name fingerprint held in
        /// the low 20 bits (mask 0xFFFFF), as read by getElementProperties and showProperties.
        /// </summary>
        private const int HAS_ATTRIBUTES = 1 << 30;
        private const int HAS_CHILD_ELEMENTS = 1 << 29;
        private const int HAS_NON_WHITESPACE_TEXT_NODES = 1 << 28;
        private const int HAS_WHITESPACE_TEXT_NODES = 1 << 27;
        private const int HAS_DIVERSE_CHILD_ELEMENTS = 1 << 26;
        private const int HAS_REPEATED_CHILD_ELEMENTS = 1 << 25;
        /// <summary>
        /// Shared formatter instances assigned in the static constructor; list layouts are not here
        /// because they are built per plan entry with a child fingerprint.
        /// </summary>
        private static readonly ElementFormatter EMPTY;
        private static readonly ElementFormatter EMPTY_PLUS;
        private static readonly ElementFormatter SIMPLE;
        private static readonly ElementFormatter SIMPLE_PLUS;
        private static readonly ElementFormatter RECORD;
        private static readonly ElementFormatter SEQUENCE;
        private static readonly ElementFormatter MIXED;
        private static readonly ElementFormatter SERIALIZED_XML;
        private static readonly ElementFormatter DEEP_SKIP;
        private static readonly ElementFormatter ERROR_LAYOUT;

        /// <summary>
        /// Key shape for the map built from a processing instruction: "#target" holds its name,
        /// "#data" its string value.
        /// </summary>
        private static readonly Shape PI_SHAPE;

        /// <summary>
        /// Parses the node's string value with the xs:boolean lexical rules; a conversion result
        /// that is not an atomic value marks failure and the original string is returned, so "true"
        /// becomes a boolean but "yes" stays a string.
        /// </summary>
        private static AtomicValue tryBoolean(NodeInfo node) {
            UnicodeString s = node.getUnicodeStringValue();
            ConversionResult bv = StringConverter.StringToBoolean.INSTANCE.convertString(s);
            if (bv is AtomicValue) {
                return (AtomicValue)bv;
            } else {
                return new StringValue(s);
            }
        }

        /// <summary>
        /// parseNumber yields NaN for text it cannot parse, so NaN is only returned when the
        /// trimmed text is literally "NaN"; e.g. "12.5" gives a number, " NaN " gives double NaN,
        /// and "abc" stays the string "abc".
        /// </summary>
        private static AtomicValue tryNumeric(NodeInfo node) {
            string s = node.getStringValue();
            NumericValue val = NumericValue.parseNumber(s);
            if (val.isNaN()) {
                if (s.Trim().Equals("NaN")) {
                    return DoubleValue.NaN;
                } else {
                    return new StringValue(s);
                }
            } else {
                return val;
            }
        }

        static ElementToMap() {
            // Throws UnsuitablePlanException if there is any child element or non-whitespace text;
            // a nilled element maps to JSON null, any other to the empty string.
            EMPTY = (element, cc) => {
                checkEmptyElement(element, "empty");
                return new SingleEntryMap(
                    new StringValue(cc.makeName(element)),
                    element.isNilled() ? JSONEmitter.JSON_NULL : StringValue.EMPTY_STRING, 40);
            };
            // Attributes become keys of an inner map; a nilled element also gets "#content" set to
            // JSON null. The content check comes after the attributes, but on failure the builder
            // is discarded anyway.
            EMPTY_PLUS = (element, cc) => {
                StringMapBuilder mapb = new StringMapBuilder(40);
                addAttributes(element, cc, mapb);
                if (element.isNilled()) {
                    mapb.put(new Twine8("#content"), JSONEmitter.JSON_NULL);
                }
                checkEmptyElement(element, "empty-plus");
                return new SingleEntryMap(new StringValue(cc.makeName(element)), mapb.getCompletedMapConfidently(), 40);
            };
            // Child elements make the layout unsuitable; text, comments and processing
            // instructions are allowed, and the value is the element's typed or hinted simple
            // content.
            SIMPLE = (element, cc) => {
                checkSimpleContent(element, "simple");
                return new SingleEntryMap(
                    new StringValue(cc.makeName(element)),
                    element.isNilled()
                        ? JSONEmitter.JSON_NULL
                        : cc.makeSimpleContent(element), 40); 
            };
            // Like SIMPLE but wrapped in a map with the attributes, the content always stored
            // under "#content".
            SIMPLE_PLUS = (element, cc) => {
                checkSimpleContent(element, "simple-plus");
                StringMapBuilder mapb = new StringMapBuilder(40);
                addAttributes(element, cc, mapb);
                mapb.put(new Twine8("#content"),
                    element.isNilled()
                        ? JSONEmitter.JSON_NULL
                        : cc.makeSimpleContent(element));
                return new SingleEntryMap(new StringValue(cc.makeName(element)), mapb.getCompletedMapConfidently(), 40);
            };
            RECORD = (element, cc) => {
                // Pushed so that children and attributes are named relative to this element's
                // namespace; popped before the element names itself.
                cc.elementNameStack.Push(element.getQName());
                StringMapBuilder mapb = new StringMapBuilder(40);
                // Two children giving the same key are combined: the second turns the value into a
                // two-member array and later ones are appended, e.g. three <tel> children become
                // "tel": [v1, v2, v3].
                mapb.setCombiner((existing, addition, cxt) => {
                    if (existing is ArrayItem array) {
                        return array.append(addition);
                    }
                    return SimpleArrayItem.of(new GroundedValue[] { existing, addition });
                });
                addAttributes(element, cc, mapb);
                if (element.isNilled()) {
                    // A nilled record keeps its attributes and sets "#content" to the empty
                    // sequence rather than JSON null.
                    mapb.put(new Twine8("#content"), EmptySequence.INSTANCE);
                } else {
                    SequenceIterator children = element.iterateChildAxis(NodeKindType.ELEMENT);
                    NodeInfo child;
                    while ((child = (NodeInfo)children.next()) != null) {
                        MapItem value = processElement(child, cc);
                        if (value != null) {
                            // Each child's single-entry map is merged into this record, so the
                            // child's key and value become an entry here; skipped children (null)
                            // add nothing.
                            foreach (KeyValuePair kv in value.keyValuePairs()) {
                                mapb.put(kv.key.getUnicodeStringValue(), kv.value);
                            }
                        }
                    }
                }
                cc.elementNameStack.Pop();
                return new SingleEntryMap(new StringValue(cc.makeName(element)), mapb.getCompletedMap(), 40);
            };
            // Both produce an array of the element's attributes and children in document order;
            // SEQUENCE drops whitespace-only text nodes, MIXED keeps all text.
            SEQUENCE = (element, cc) => ElementToMap.makeMixedElementContent(element, cc, true);
            MIXED = (element, cc) => ElementToMap.makeMixedElementContent(element, cc, false);
            // The whole element, markup included, becomes one string value: XML method, no
            // indentation, no XML declaration.
            SERIALIZED_XML = (element, cc) => {
                UnicodeBuilder ub = new UnicodeBuilder();
                UnicodeWriterResult result = new UnicodeWriterResult(ub, null);
                SerializationProperties salest = new SerializationProperties();
                salest.setProperty("method", "xml");
                salest.setProperty("indent", "no");
                salest.setProperty("omit-xml-declaration", "yes");
                QueryResult.serialize(element, result, salest);
                return new SingleEntryMap(new StringValue(cc.makeName(element)), new StringValue(ub.toUnicodeString()), 40);
            };
            // Returning null removes the element and its whole subtree from the result.
            DEEP_SKIP = (element, cc) => {
                return null;
            };
            // A plain XPathException, not UnsuitablePlanException, so processElement does not fall
            // back to the "*" formatter.
            ERROR_LAYOUT = (element, cc) => {
                throw new XPathException("Conversion error requested for element " + element.getDisplayName(), "FOJS0008");
            };

            // XQuery 4.0 options
            PI_SHAPE = new Shape(new Twine8("#target"), new Twine8("#data"));
            OptionsParameter details = new OptionsParameter(40);
            details.addAllowedOption("attribute-marker", SequenceType.SINGLE_STRING, new StringValue("@"));
            details.addAllowedOption("name-format", SequenceType.one(EnumerationUnionType.of("local", "lexical", "eqname", "default")));
            details.addAllowedOption("plan", SequenceType.one(ElementToMapPlan.RETURN_TYPE), EmptyMap.INSTANCE_40);
            OPTION_DETAILS = details;
        }

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {          
            // The context is new for each call, so layout maps and type hints from one call's plan
            // never affect another.
            ConversionContext cc = new ConversionContext();
            cc.config = context.getConfiguration();
            cc.schema = getRetainedStaticContext().getImportedSchema();
            // The sentinel has no namespace, so under the default name format a no-namespace
            // outermost element is keyed by its local name.
            cc.elementNameStack.Push(new StructuredQName("", NamespaceUri.NULL, "dummy"));   // a suitable sentinel value
            // The options argument is optional; without it no plan, marker or name format is set
            // and every element is formatted from its schema type or inferred content.
            if (arguments.Length > 1) {
                MapItem options = (MapItem)arguments[1].head();
                if (options != null) {
                    // Validates the supplied map against OPTION_DETAILS and fills in declared
                    // defaults before the values are read below.
                    IDictionary<string, GroundedValue> checkedOptions = getDetails().optionDetails.processSuppliedOptions(options, context, 40);
                    cc.attributeMarker = ((StringValue) MapUtils.Get(checkedOptions, "attribute-marker")).getStringValue();
                    GroundedValue name = MapUtils.Get(checkedOptions, "name-format");
                    if (name != null) {
                        // Any value outside the four known names falls back to DEFAULT.
                        cc.nameFormat = name.getStringValue() switch {
                                "lexical" => NameFormat.LEXICAL,
                                "local" => NameFormat.LOCAL,
                                "eqname" => NameFormat.EQNAME,
                                "default" => NameFormat.DEFAULT,
                                _ => NameFormat.DEFAULT
                            };
                    }
                    initLayoutMap(cc, checkedOptions, context.getConfiguration());
                }
            }

            // An empty first argument returns the empty sequence without any conversion.
            NodeInfo node = (NodeInfo)arguments[0].head();
            if (node == null) {
                return EmptySequence.INSTANCE;
            }
            Item result = processElement(node, cc);
            // The outermost element can itself be dropped by a deep-skip layout, which also yields
            // the empty sequence.
            if (result == null) {
                return EmptySequence.INSTANCE;
            } else {
                return result;
            }
        }

        private void initLayoutMap(ConversionContext cc, IDictionary<string, GroundedValue> checkedOptions, Configuration config)
        {
            // The "plan" option's value: a map from element names, "@"-prefixed attribute names,
            // or "*", to maps holding "layout", "type" and, for list layouts, "child".
            MapItem layoutOption = (MapItem) MapUtils.Get(checkedOptions, "plan").materialize();
            NamePool pool = config.getNamePool();
            foreach (KeyValuePair entry in layoutOption.keyValuePairs()) {
                string key = entry.key.getStringValue();
                // The "*" entry's layout is stored under -1, the key processElement reads as its
                // fallback.
                if (key.Equals("*")) {
                    string layout = ((StringValue) ((MapItem) entry.value).get(new StringValue("layout"))).getStringValue();
                    cc.layoutMap.put(-1, formatterFor(layout, -1));
                }
                // Attribute entries only record a boolean or numeric type hint; attributes have no
                // layout.
                if (key.StartsWith("@")) {
                    // is an attribute as JSON key name
                    int fp = fingerprintForName(pool, key.Substring(1));
                    string type = ((MapItem) entry.value).get(new StringValue("type")).head().getStringValue();
                    if (type.Equals("boolean")) {
                        cc.booleanAttributes.add(fp);
                    } else if (type.Equals("numeric")) {
                        cc.numericAttributes.add(fp);
                    }
                } else {
                    int fp = fingerprintForName(pool, key);
                    MapItem planForElement = (MapItem)entry.value;
                    StringValue layout = (StringValue) planForElement.get(new StringValue("layout"));
                    // The layout must be exactly one string; otherwise XPTY0004 is raised before
                    // any element is converted.
                    if (layout == null || layout.getLength() != 1 || !(layout.head() is StringValue)) {
                        throw new XPathException(
                                "element-to-map: invalid or missing layout value " + Err.depictSequence(layout),
                                "XPTY0004");
                    }
                    string layoutName = ((StringValue) planForElement.get(new StringValue("layout"))).getStringValue();
                    int childFingerprint = -1;
                    // Matches both "list" and "list-plus"; the optional "child" name fixes which
                    // child element the list formatter expects.
                    if (layoutName.StartsWith("list")) {
                        StringValue child = (StringValue) planForElement.get(new StringValue("child"));
                        if (child != null) {
                            childFingerprint = fingerprintForName(pool, child.getStringValue());
                        }
                    }
                    StringValue type = (StringValue) planForElement.get(new StringValue("type"));
                    if (type != null) {
                        string typeVal = ((AtomicValue) type.head()).getStringValue();
                        if (typeVal.Equals("boolean")) {
                            cc.booleanElements.add(fp);
                        } else if (typeVal.Equals("numeric")) {
                            cc.numericElements.add(fp);
                        }
                    }
                    // A repeated name in the plan overwrites the earlier formatter for the same
                    // fingerprint.
                    cc.layoutMap.put(fp, formatterFor(layoutName, childFingerprint));
                }
            }
        }

        /// <summary>
        /// A key starting with "Q{" is read as an EQName with its namespace; every other key is
        /// taken as a no-namespace local name, so "a:b" is allocated as the local name "a:b".
        /// Allocating in the name pool gives plan names the same fingerprints as matching nodes.
        /// </summary>
        private static int fingerprintForName(NamePool pool, string key) {
            int fp;
            if (key.StartsWith("Q{")) {
                StructuredQName q = StructuredQName.fromEQName40(key);
                fp = pool.allocateFingerprint(q.getNamespaceUri(), q.getLocalPart());
            } else {
                fp = pool.allocateFingerprint(NamespaceUri.NULL, key);
            }
            return fp;
        }

        /// <summary>
        /// Maps a layout name from a plan or inference to a formatter; list layouts get a fresh
        /// closure capturing the child fingerprint (-1 when none is required), and unknown names
        /// raise XPTY0004.
        /// </summary>
        private static ElementFormatter formatterFor(string name, int childFingerprint)
        {
            switch (name) {
                case "empty":
                    return EMPTY;
                case "empty-plus":
                    return EMPTY_PLUS;
                case "simple":
                    return SIMPLE;
                case "simple-plus":
                    return SIMPLE_PLUS;
                case "list":
                    return getListFormatter(childFingerprint);
                case "list-plus":
                    return getListPlusFormatter(childFingerprint);
                case "record":
                    return RECORD;
                case "sequence":
                    return SEQUENCE;
                case "mixed":
                    return MIXED;
                case "xml":
                    return SERIALIZED_XML;
                case "deep-skip":
                    return DEEP_SKIP;
                case "error":
                    return ERROR_LAYOUT;
                default:
                    throw new XPathException("element-to-map: bad layout option '" + name + "'", "XPTY0004");
            }
        }

        /// <summary>
        /// Packs facts about an element's content into one int: flag bits for attributes, child
        /// elements, whitespace and non-whitespace text, diverse and repeated child names, and in
        /// the low 20 bits the fingerprint of the first child element. Example: children
        /// &lt;a/&gt;&lt;b/&gt;&lt;a/&gt; set C, D and R, with a's fingerprint in the low bits,
        /// since b is a second distinct name and a is then seen again.
        /// </summary>
        private int getElementProperties(NodeInfo element, int properties) {
            if ((properties & HAS_ATTRIBUTES) == 0 && element.attributes().size() > 0) {
                properties |= HAS_ATTRIBUTES;
            }
            if (element.hasChildNodes()) {
                // Seeded from the low bits of the supplied properties, so a fingerprint already
                // present makes any differently named child count as diverse.
                int current = properties & 0xFFFFF;
                int childCount = 0;
                bool repeating = false;
                bool diverse = false;
                IntSet names = new IntHashSet();
                SequenceIterator children = element.iterateChildAxis(null);
                NodeInfo node;
                while ((node = (NodeInfo)children.next()) != null) {
                    if (node.getNodeKind() == Type.TEXT) {
                        if (Whitespace.isAllWhite(node.getUnicodeStringValue())) {
                            properties |= HAS_WHITESPACE_TEXT_NODES;
                        } else {
                            properties |= HAS_NON_WHITESPACE_TEXT_NODES;
                        }
                    } else if (node.getNodeKind() == Type.ELEMENT) {
                        childCount++;
                        int fp = node.getFingerprint();
                        if (names.contains(fp)) {
                            repeating = true;
                        } else {
                            if (!names.isEmpty()) {
                                diverse = true;
                            }
                            names.add(fp);
                        }
                        if (current != 0 && current != fp) {
                            diverse = true;
                        }
                        // Only the first child element's fingerprint is recorded.
                        if (current == 0) {
                            properties |= fp;
                            current = fp;
                        }
                    }
                }
                if (childCount > 0) {
                    properties |= HAS_CHILD_ELEMENTS;
                    if (diverse) {
                        properties |= HAS_DIVERSE_CHILD_ELEMENTS;
                    }
                    if (repeating) {
                        properties |= HAS_REPEATED_CHILD_ELEMENTS;
                    }
                }
            }
            return properties;
        }

        /// <summary>
        /// Choice order: the plan entry for this element's name, then a formatter derived from a
        /// non-trivial schema type, then the plan's "*" entry, then a layout inferred from the
        /// element's content by ElementToMapPlan.
        /// </summary>
        private static MapItem processElement(NodeInfo element, ConversionContext cc)
        {
            ElementFormatter formatter = cc.layoutMap.get(element.getFingerprint());
            ElementFormatter defaultFormatter = cc.layoutMap.get(-1);

            if (formatter != null) {
                try {
                    return formatter(element, cc);
                } catch (UnsuitablePlanException) {
                    if (defaultFormatter != null) {
                        return defaultFormatter(element, cc);
                    } else {
                        throw;
                    }
                }
            } else {
                SchemaType type = element.getSchemaType();
                // Typed elements use the schema-derived formatter without a try block, so an
                // unsuitable layout there is not retried with the "*" entry.
                if (type != AnyType.INSTANCE && type != Untyped.INSTANCE) {
                    formatter = getElementFormatterForSchemaType(cc.schema, type);
                    return formatter(element, cc);
                } else {
                    if (defaultFormatter != null) {
                        return defaultFormatter(element, cc);
                    } else {
                        string layout = ElementToMapPlan.getInferredLayout(ElementToMapPlan.getElementProperties(element, 0));
                        return formatterFor(layout, -1)(element, cc);
                    }
                }
            }
        }

        /// <summary>
        /// Comments, processing instructions and whitespace-only text are allowed; any child
        /// element or non-whitespace text makes the empty layout unsuitable.
        /// </summary>
        private static void checkEmptyElement(NodeInfo element, string layout)
        {
            SequenceIterator children = element.iterateChildAxis(AnyGNode.TEST);
            NodeInfo child;
            while ((child = (NodeInfo)children.next()) != null) {
                if (child.getNodeKind() == Type.ELEMENT ||
                        (child.getNodeKind() == Type.TEXT && 
                        !Whitespace.isAllWhite(child.getUnicodeStringValue()))) {
                    throw new UnsuitablePlanException(
                            "element-to-map: selected " + layout + " layout for element " + Err.depict(element) + ", but element has content");
                }
            }
        }

        /// <summary>
        /// Only child elements disqualify the simple layouts; any text, comment or processing
        /// instruction children are allowed.
        /// </summary>
        private static void checkSimpleContent(NodeInfo element, string layout)
        {
            SequenceIterator children = element.iterateChildAxis(AnyGNode.TEST);
            NodeInfo child;
            while ((child = (NodeInfo)children.next()) != null) {
                if (child.getNodeKind() == Type.ELEMENT) {
                    throw new UnsuitablePlanException(
                            "element-to-map: selected " + layout + " layout for " + Err.depict(element) + ", but element has content");
                }
            }
        }

        /// <summary>
        /// An element layout in which all children are of the same name, and they aren't wrapped; instead
        /// they are put in an array as the value, with one entry for the common element name, alongside
        /// the attributes.
        /// </summary>
        private static ElementFormatter getListPlusFormatter(int childFingerprint)
        {
            // Attributes other than those in the XML Schema instance namespace become keys of an
            // inner map, as in addAttributes.
            return (element, cc) =>
            {
                    StringMapBuilder mapb = new StringMapBuilder(40);
                    SequenceIterator attributes = element.iterateAttributeAxis(AnyGNode.TEST);
                    NodeInfo attribute;
                    while ((attribute = (NodeInfo)attributes.next()) != null) {
                        if (attribute.getNamespaceUri() != NamespaceUri.SCHEMA_INSTANCE) {
                            mapb.put(StringView.of(cc.makeName(attribute)), cc.makeSimpleContent(attribute));
                        }
                    }
                    if (element.isNilled()) {
                        // A nilled element keeps the attributes collected above and maps "#content"
                        // to JSON null, wrapped under the element's name.
                        mapb.put(new Twine8("#content"), JSONEmitter.JSON_NULL);
                        return new SingleEntryMap(new StringValue(cc.makeName(element)), mapb.getCompletedMapConfidently(), 40);
                    } else {
                        // Pushed before the children are named so each child key is judged against
                        // this element's namespace.
                        cc.elementNameStack.Push(element.getQName());
                        IList<GroundedValue> children = new List<GroundedValue>();
                        string childName = null;
                        foreach (NodeInfo child in element.children(NodeKindType.ELEMENT)) {
                            // The array's key is taken from the first child element's name, even
                            // if that child's own conversion returns null.
                            if (childName == null) {
                                childName = cc.makeName(child);
                            }
                            MapItem value = processElement(child, cc);
                            if (value != null) {
                                // Each child's formatter yields a single-entry map, so only its
                                // value is kept; the child's name lives in the shared key instead.
                                foreach (KeyValuePair kv in value.keyValuePairs()) {
                                    children.Add(kv.value);
                                    break;
                                }
                            }
                        }
                        if (childName != null) {
                            mapb.put(StringView.of(childName), new SimpleArrayItem(children));
                        } else if (childFingerprint > 0) {
                            Orphan o = new Orphan(cc.config);
                            o.setNodeKind(Type.ELEMENT);
                            o.setNodeName(new FingerprintedQName(cc.config.getNamePool().getStructuredQName(childFingerprint)));
                            mapb.put(StringView.of(cc.makeName(o)), SimpleArrayItem.EMPTY_ARRAY);
                        }
                        cc.elementNameStack.Pop();
                        return new SingleEntryMap(new StringValue(cc.makeName(element)), mapb.getCompletedMapConfidently(), 40);
                    }
                };
        }

        private static ElementFormatter getListFormatter(int childFingerprint)
        {
            return (element, cc) =>
            {
                    // A nilled element maps straight to JSON null, with no check of its children.
                    if (element.isNilled()) {
                        return new SingleEntryMap(new StringValue(cc.makeName(element)), JSONEmitter.JSON_NULL, 40);
                    }
                    // Starts as the plan's child fingerprint, or -1 when none was given, in which
                    // case the first child element sets the name every later child must match.
                    // Example: with no plan child, <x/><x/><y/> fails at y.
                    int untestedFingerprint = childFingerprint; // fingerprint of children to be checked against plan
                    SequenceIterator children = element.iterateChildAxis(null);
                    NodeInfo child;
                    while ((child = (NodeInfo)children.next()) != null) {
                        if (child.getNodeKind() == Type.ELEMENT) {
                            if (untestedFingerprint != -1 && child.getFingerprint() != untestedFingerprint) {
                                NamePool pool = child.getConfiguration().getNamePool();
                                throw new UnsuitablePlanException(
                                        "element-to-map: plan for " + Err.depict(element) + " requests list layout with child element " +
                                                pool.getEQName(untestedFingerprint) + ", but element has a child " +
                                                Err.depict(child));
                            }
                            untestedFingerprint = child.getFingerprint();
                        }
                        // Non-whitespace text cannot be placed in an array of child values, so it
                        // also makes the list layout unsuitable.
                        if (child.getNodeKind() == Type.TEXT && !Whitespace.isAllWhite(child.getUnicodeStringValue())) {
                            throw new UnsuitablePlanException(
                                    "element-to-map: plan for " + Err.depict(element) + " requests list layout, "
                                            + "but element contains non-whitespace " + Err.depict(child));
                        }
                    }
                    // A second pass converts the children, run only once all of them passed the
                    // checks above; the result is the element name mapped to an array of child
                    // values, without the child names.
                    IList<GroundedValue> values = new List<GroundedValue>();
                    cc.elementNameStack.Push(element.getQName());
                    foreach (NodeInfo item in element.children(NodeKindType.ELEMENT)) {
                        MapItem value = processElement(item, cc);
                        if (value != null) {
                            foreach (KeyValuePair kv in value.keyValuePairs()) {
                                values.Add(kv.value);
                                break;
                            }
                        }
                    }
                    cc.elementNameStack.Pop();
                    return new SingleEntryMap(new StringValue(cc.makeName(element)), new SimpleArrayItem(values), 40);
                };
        }

        /// <summary>
        /// Attributes in the XML Schema instance namespace, such as xsi:nil or xsi:type, are left
        /// out; others become entries keyed by makeName with the attribute marker.
        /// </summary>
        private static void addAttributes(NodeInfo element, ConversionContext cc, StringMapBuilder map)
        {
            SequenceIterator attributes = element.iterateAttributeAxis(AnyGNode.TEST);
            NodeInfo attribute;
            while ((attribute = (NodeInfo)attributes.next()) != null) {
                if (attribute.getNamespaceUri() != NamespaceUri.SCHEMA_INSTANCE) {
                    map.put(StringView.of(cc.makeName(attribute)), cc.makeSimpleContent(attribute));
                }
            }
        }

        /// <summary>
        /// Builds an ordered array: single-entry maps for attributes, then for each child node a
        /// string for text, {"#comment": text}, {"#processing-instruction": {"#target", "#data"}},
        /// or the child element's own map. Skipped child elements leave no item.
        /// </summary>
        private static MapItem makeMixedElementContent(NodeInfo element, ConversionContext cc, bool stripSpace)
        {
            cc.elementNameStack.Push(element.getQName());
            IList<GroundedValue> list = new List<GroundedValue>();
            SequenceIterator attributes = element.iterateAttributeAxis(AnyGNode.TEST);
            NodeInfo attribute;
            while ((attribute = (NodeInfo)attributes.next()) != null) {
                if (attribute.getNamespaceUri() != NamespaceUri.SCHEMA_INSTANCE) {
                    list.Add(new SingleEntryMap(new StringValue(cc.makeName(attribute)), cc.makeSimpleContent(attribute), 40));
                }
            }
            if (element.isNilled()) {
                // A nilled element keeps its attribute items and adds a "#content" item set to
                // JSON null instead of its children.
                list.Add(new SingleEntryMap(new StringValue("#content"), JSONEmitter.JSON_NULL, 40));
            } else {
                SequenceIterator children = element.iterateChildAxis(null);
                NodeInfo child;
                while ((child = (NodeInfo)children.next()) != null) {
                    switch (child.getNodeKind()) {
                        case Type.TEXT:
                            // With stripSpace false every text node is kept, whitespace-only ones
                            // included.
                            if (!stripSpace || !Whitespace.isAllWhite(child.getUnicodeStringValue())) {
                                list.Add(new StringValue(child.getStringValue()));
                            }
                            break;
                        case Type.COMMENT:
                            list.Add(new SingleEntryMap(new StringValue("#comment"), new StringValue(child.getStringValue()), 40));
                            break;
                        case Type.PROCESSING_INSTRUCTION:
                            ShapedMap pif = new ShapedMap(PI_SHAPE,
                                new StringValue(child.getLocalPart(), BuiltInAtomicType.NCNAME),
                                new StringValue(child.getStringValue()));
                            list.Add(new SingleEntryMap(new StringValue("#processing-instruction"), pif, 40));
                            break;
                        case Type.ELEMENT:
                            Item result = processElement(child, cc);
                            if (result != null) {
                                list.Add(result);
                            }
                            break;
                        default:
                            // The child axis of an element can only yield the four kinds handled
                            // above, so any other kind is treated as an internal error.
                            throw new Saxon.Ejava.lang.IllegalStateException();
                    }
                }
            }
            cc.elementNameStack.Pop();
            return new SingleEntryMap(new StringValue(cc.makeName(element)), new SimpleArrayItem(list), 40);
        }

        /// <summary>
        /// Renders a property word from getElementProperties as letters, e.g. attributes plus child
        /// elements give "AC"; with R it appends the EQName of the first child, taken from the low
        /// 20 bits.
        /// </summary>
        private string showProperties(int properties, NamePool pool)
        {
            string s = "";
            if ((properties & HAS_ATTRIBUTES) != 0) {
                s += "A";
            }
            if ((properties & HAS_CHILD_ELEMENTS) != 0) {
                s += "C";
            }
            if ((properties & HAS_NON_WHITESPACE_TEXT_NODES) != 0) {
                s += "T";
            }
            if ((properties & HAS_WHITESPACE_TEXT_NODES) != 0) {
                s += "W";
            }
            if ((properties & HAS_DIVERSE_CHILD_ELEMENTS) != 0) {
                s += "D";
            }
            if ((properties & HAS_REPEATED_CHILD_ELEMENTS) != 0) {
                s += "R:" + pool.getEQName(properties & 0xFFFFF);
            }
            return s;
        }

        private static ElementFormatter getElementFormatterForSchemaType(Schema schema, SchemaType type)
        {
            if (type.isComplexType()) {
                ComplexType ct = (ComplexType)type;
                // Here "canBeEmpty" means the type allows no attributes, which selects the plain
                // layouts; types with attributes get the "-plus" variants that hold the
                // attributes.
                bool canBeEmpty = !ct.allowsAttributes(schema);
                if (ct.isEmptyContent()) {
                    return canBeEmpty ? EMPTY : EMPTY_PLUS;
                } else if (ct.isSimpleContent()) {
                    // Simple content whose type only permits the zero-length string is treated as
                    // empty.
                    if (ct.getSimpleContentType().isZeroLength()) {
                        return canBeEmpty ? EMPTY : EMPTY_PLUS;
                    } else {
                        return canBeEmpty ? SIMPLE : SIMPLE_PLUS;
                    }
                } else if (ct.isMixedContent()) {
                    return MIXED;
                } else {
                    OpenContentVariety parentOpen = ct.getOpenContentMode();
                    // An element wildcard or open content in suffix or interleave mode means the
                    // set of children is unknown, so neither list nor record layouts are used.
                    bool canHaveChildren =
                        !ct.containsElementWildcard(schema) &&
                        parentOpen != OpenContentVariety.SUFFIX &&
                        parentOpen != OpenContentVariety.INTERLEAVE;
                    IntHashSet permittedChildren = new IntHashSet();
                    try {
                        ct.gatherAllPermittedChildren(schema, permittedChildren, false);
                    } catch (SchemaException) {
                        // If the permitted children cannot be determined from the schema, the
                        // general mixed layout is used.
                        return MIXED;
                    }
                    // Stays true only when no permitted child may occur more than once; note that
                    // true here means no repetition.
                    bool repeatable = true;
                    if (canHaveChildren) {
                        IntIterator iter = permittedChildren.iterator();
                        while (iter.hasNext()) {
                            int child = iter.next();
                            if (Cardinality.allowsMany(ct.getElementParticleCardinality(child, schema, true))) {
                                repeatable = false;
                                break;
                            }
                        }
                    } else {
                        repeatable = false;
                    }
                    // Exactly one possible child that may repeat gives a list layout with that
                    // child's fingerprint, e.g. a type holding only <item> with maxOccurs
                    // unbounded.
                    if (permittedChildren.size() == 1 && canHaveChildren && !repeatable) {
                        IntIterator iter = permittedChildren.iterator();
                        int child = iter.hasNext() ? iter.next() : -1;
                        return canBeEmpty ? getListFormatter(child) : getListPlusFormatter(child);
                    }
                    // Known children that never repeat become record keys, e.g. one <name> and one
                    // <age>; every other element-only type falls back to SEQUENCE.
                    if (canHaveChildren && repeatable) {
                        return RECORD;
                    } else {
                        return SEQUENCE;
                    }
                }
            } else {    // simple type that can't have child elements
                return SIMPLE;
            }
        }
    }
}
