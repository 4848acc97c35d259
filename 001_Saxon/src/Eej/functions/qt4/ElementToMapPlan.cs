/*
 * Infers a layout plan for converting elements to maps by surveying every element and attribute in
 * the supplied nodes, much like deriving a mini-schema. gatherUniformityData walks each node's
 * descendant-or-self elements. It merges per-name summary bits into two int maps, one for element
 * names and one for attribute names, and records which child names appear under each parent name.
 * call then turns each element's bits into a layout string via getInferredLayout, adding a type
 * for simple layouts and the child name for list layouts, and adds an @-prefixed entry for each
 * attribute whose values all cast to boolean or numeric. Because the bits only accumulate, one
 * deviating instance of a name shapes the plan for every instance of that name.
 */
using Saxon.Ejava.lang;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.pattern.nodetest;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Saxon.Hej.value;
using Saxon.Hej.z;
using Saxon.Impl.Helpers;
using StringTool = Saxon.Hej.str.StringTool;
using Saxon.Hej.str;

namespace Saxon.Eej.functions.qt4;

public class ElementToMapPlan : SystemFunction
{
    /// <summary>
    /// Shape of each element entry in the result: call always writes layout, and writes child only
    /// for list layouts and type only for simple layouts.
    /// </summary>
    public static ItemType ELEMENT_LAYOUT = RecordType.nonExtensible(new RecordType.Field[] {
        new RecordType.Field("layout", SequenceType.one(EnumerationUnionType.of(new string[] {"empty", "empty-plus", "simple", "simple-plus", "list", "list-plus", "record", "sequence", "mixed", "xml", "error", "deep-skip"})), false),
        new RecordType.Field("child", SequenceType.SINGLE_STRING, true),
        new RecordType.Field("type", SequenceType.one(EnumerationUnionType.of(new string[] {"numeric", "boolean", "string"})), true)});

    /// <summary>
    /// Shape of each attribute entry, keyed in the result by the attribute name with an @ prefix;
    /// only a type field is ever written.
    /// </summary>
    public static ItemType ATTRIBUTE_LAYOUT = RecordType.nonExtensible(new RecordType.Field[] {
        new RecordType.Field("type", SequenceType.one(EnumerationUnionType.of(new string[] {"numeric", "boolean", "string"})), false)});

#pragma warning disable 108
    /// <summary>
    /// Declared result type: a map from string keys to either of the two record shapes above.
    /// </summary>
    public static ItemType RETURN_TYPE = new MapType(BuiltInAtomicType.STRING,
        SequenceType.one(ChoiceItemType.of(new ItemType[] {ELEMENT_LAYOUT, ATTRIBUTE_LAYOUT})));
#pragma warning restore 108

    /// <summary>
    /// The properties int packs these flags into bits 23 to 30 and, in bits 0 to 19, the
    /// fingerprint of the first child element seen for that element name; the flags are only ever
    /// set with |= and never cleared, so each records whether any instance showed the feature.
    /// </summary>
    private const int HAS_ATTRIBUTES = 0b0100_0000_0000_0000_0000_0000_0000_0000; // bit 30
    private const int HAS_CHILD_ELEMENTS = 0b0010_0000_0000_0000_0000_0000_0000_0000; // bit 29
    private const int HAS_NON_WHITESPACE_TEXT_NODES = 0b0001_0000_0000_0000_0000_0000_0000_0000; // bit 28
    private const int HAS_WHITESPACE_TEXT_NODES = 0b0000_1000_0000_0000_0000_0000_0000_0000; // bit 27
    private const int HAS_DIVERSE_CHILD_ELEMENTS = 0b0000_0100_0000_0000_0000_0000_0000_0000; // bit 26
    private const int HAS_REPEATED_CHILD_ELEMENTS = 0b0000_0010_0000_0000_0000_0000_0000_0000; // bit 25
    /// <summary>
    /// The two NOT_CASTABLE bits are negative: a clear bit means every value seen so far cast
    /// successfully, so a name counts as boolean and numeric until some value disproves it.
    /// </summary>
    private const int NOT_CASTABLE_TO_BOOLEAN = 0b0000_0001_0000_0000_0000_0000_0000_0000; // bit 24
    private const int NOT_CASTABLE_TO_NUMERIC = 0b0000_0000_1000_0000_0000_0000_0000_0000; // bit 23

    public override MapItem call(XPathContext context, Sequence[] arguments) {

        NamePool pool = context.getNamePool();

        // All three maps are keyed by name fingerprints, so every element or attribute with the
        // same expanded name shares one entry.
        var elementProperties = new IntToIntHashMap();  // element name, properties
        var parentage = new IntHashMap<IntSet>();       // parent name, child names
        var attributeProperties = new IntToIntHashMap(); // attribute name, properties

        // Process the supplied source, gathering raw data about the XML tree - like a mini-schema.
        gatherUniformityData(arguments[0], elementProperties, parentage, attributeProperties);

        // structure to return
        var returnMap = new StringMapBuilder(elementProperties.size() + attributeProperties.size());

        // Each element name becomes exactly one entry, and its layout comes purely from the merged
        // bits for that name.
        IntIterator elementIter = elementProperties.keyIterator();
        while (elementIter.hasNext()) {
            int name = elementIter.next();
            int properties = elementProperties.get(name);
            string layout = getInferredLayout(properties);
            var details = new StringMapBuilder(3);
            details.put(new Twine8("layout"), new StringValue(layout));
            // Only simple and simple-plus layouts get a type, and string is left implicit; e.g.
            // sole text content 1 gives boolean, while 2 gives numeric.
            if (layout.StartsWith("simple")) {
                string dataType = getInferredType(properties);
                if (!"string".Equals(dataType)) {
                    details.put(new Twine8("type"), new StringValue(dataType));
                }
            }
            // Child names are merged across all instances of this element name, so the child entry
            // is written only when every instance had children of one and the same name; a list
            // layout implies child elements, so a parentage entry exists.
            if (layout.StartsWith("list")) {
                IntSet allChildNames = parentage.get(name); // parent node has a list of children with these names
                if (allChildNames.size() == 1) {
                    IntIterator childIter = allChildNames.iterator();
                    int childName = childIter.hasNext() ? childIter.next() : -1;
                    details.put(new Twine8("child"), new StringValue(nameOfNode(pool, childName)));
                }
            }
            // Key is the local name for no-namespace names, otherwise the Q{uri}local form.
            string key = nameOfNode(pool, name);
            returnMap.put(StringTool.fromCharSequence(key), details.getCompletedMapConfidently());
        }

        // Attributes are reported only when their values inferred as boolean or numeric;
        // string-typed attributes get no entry at all.
        IntIterator attributeIter = attributeProperties.keyIterator();
        while (attributeIter.hasNext()) {
            int name = attributeIter.next();
            string dataType = getInferredType(attributeProperties.get(name));
            if (!"string".Equals(dataType)) {
                pool.getStructuredQName(name);
                // The @ prefix keeps attribute keys apart from element keys with the same name.
                string key = "@" + nameOfNode(pool, name);
                MapItem details = new SingleEntryMap(new StringValue("type"), new StringValue(dataType), 40);
                returnMap.put(StringTool.fromCharSequence(key), details);
            }
        }

        return returnMap.getCompletedMapConfidently();

    }

    /// <summary>
    /// Returns the bare local name when the name has no namespace and the EQName form otherwise,
    /// e.g. local part x in namespace u becomes Q{u}x.
    /// </summary>
    private static string nameOfNode(NamePool pool, int fp) {
        StructuredQName sQName = pool.getStructuredQName(fp);
        return sQName.hasURI(NamespaceUri.NULL) ? sQName.getLocalPart() : sQName.getEQName();
    }

    /**
     * Gathers summary data about all elements and attributes in the input documents.
     *
     * @param input             a sequence of items (normally document nodes)
     * @param elementProperties store a record of known element summary data for elements
     * @param parentage         a key-value store in which the values are sets of known child names indexed by parent element name
     * @param attributeProperties store a record of known summary data for attributes
     */
    private void gatherUniformityData(Sequence input,
                                      IntToIntHashMap elementProperties,
                                      IntHashMap<IntSet> parentage,
                                      IntToIntHashMap attributeProperties) {
        // Each input item is cast to NodeInfo, so a non-node item in the input fails the cast.
        SequenceIterator items = input.iterate();
        Item it;
        while ((it = items.next()) != null) {
            NodeInfo node = (NodeInfo)it;
            // iterate over the top node and its descendants
            SequenceIterator descendants = node.iterateDescendantOrSelfAxis(NodeKindType.ELEMENT);
            NodeInfo descendant;
            while ((descendant = (NodeInfo)descendants.next()) != null) {
                // key stores parent element fingerprint, value a set of child fingerprints
                int parentName = descendant.getFingerprint();
                NodeInfo parent = (NodeInfo)descendant.getParent();
                if (parent != null && parent.getNodeKind() == Type.ELEMENT) {
                    int parentFingerprint = parent.getFingerprint();
                    IntSet names = parentage.get(parentFingerprint);
                    if (names == null) {
                        names = new IntHashSet(4);
                        parentage.put(parentFingerprint, names);
                    }
                    names.add(parentName);
                }
                updateElementProperties(descendant, elementProperties);
                // Every attribute is folded into the attribute map independently of the owning
                // element's name.
                SequenceIterator attributes = descendant.iterateAttributeAxis(AnyGNode.TEST);
                NodeInfo at;
                while ((at = (NodeInfo)attributes.next()) != null) {
                    updateAttributeProperties(at, attributeProperties);
                }
            }
        }
    }

    /**
     * use the known data to determine the data type name
     *
     * @param properties known about the element
     * @return the data type name
     */
    private static string getInferredType(int properties) {
        // Boolean is tested before numeric, so values such as 0 and 1, which cast to both, are
        // typed boolean; string is returned only when both casts failed for some value.
        if ((properties & NOT_CASTABLE_TO_BOOLEAN) == 0) {
            return "boolean";
        }
        if ((properties & NOT_CASTABLE_TO_NUMERIC) == 0) {
            return "numeric";
        }
        return "string"; // default - less likely to be wrong.
    }

    /// <summary>
    /// Merges one element instance into the running bits for its name; a first-seen name is stored
    /// even when its bits are zero, so empty elements still appear in the plan.
    /// </summary>
    private void updateElementProperties(NodeInfo element, IntToIntHashMap data) {
        int name = element.getFingerprint();
        bool contained = data.contains(name);
        int old = contained ? data.get(name) : 0;
        int newProperties = getElementProperties(element, old);
        if (newProperties != old || !contained) {
            data.put(name, newProperties);
        }
    }

    /// <summary>
    /// Adds one instance's observations to the accumulated bits and returns them. Child elements
    /// are checked for repetition (a name seen twice under this element) and variety (two different
    /// names, or a name differing from the first child name recorded earlier). An element with no
    /// child nodes leaves the text, child and castability bits untouched.
    /// </summary>
    public static int getElementProperties(NodeInfo element, int properties) {

        if ((properties & HAS_ATTRIBUTES) == 0 && element.attributes().size() > 0) {
            properties |= HAS_ATTRIBUTES;
        }

        if (element.hasChildNodes()) {

            // The first child name recorded by any earlier instance of this element name, or zero
            // if none yet.
            int expectedChild = properties & 0b0000_0000_0000_1111_1111_1111_1111_1111; // bits 00 to 19 inclusive
            int elementChildrenCount = 0;
            int textChildren = 0;
            NodeInfo soleTextNode = null;
            bool sawRepetition = false;
            bool sawVariety = false;

            // seenNames is per instance, so repetition means one name occurring twice under the
            // same element, e.g. <a><b/><b/></a>.
            IntSet seenNames = new IntHashSet();

            SequenceIterator iter = element.iterateChildAxis(null);
            NodeInfo child;
            while ((child = (NodeInfo)iter.next()) != null) {
                // soleTextNode ends up as the last text child; it is only consulted when there is
                // exactly one.
                if (child.getNodeKind() == Type.TEXT) {
                    if (Whitespace.isAllWhite(child.getUnicodeStringValue())) {
                        properties |= HAS_WHITESPACE_TEXT_NODES;
                    }
                    else {
                        properties |= HAS_NON_WHITESPACE_TEXT_NODES;
                    }
                    textChildren++;
                    soleTextNode = child;
                }
                else if (child.getNodeKind() == Type.ELEMENT) {
                    elementChildrenCount++;
                    int childName = child.getFingerprint();
                    if (seenNames.contains(childName)) {
                        sawRepetition = true;
                    }
                    else {
                        if (!seenNames.isEmpty()) {
                            sawVariety = true;
                        }
                        seenNames.add(childName);
                    }

                    // Comparing against the remembered first child name makes instances with
                    // different single children, e.g. <a><b/></a> and <a><c/></a>, count as
                    // diverse.
                    if (expectedChild != 0 && expectedChild != childName) {
                        sawVariety = true;
                    }
                    // The first child name is stored once per element name; later instances keep
                    // the original value.
                    if (expectedChild == 0) {
                        properties |= childName;
                        expectedChild = childName;
                    }
                }
            }
            if (elementChildrenCount > 0) {
                properties |= HAS_CHILD_ELEMENTS;
                if (sawVariety) {
                    properties |= HAS_DIVERSE_CHILD_ELEMENTS;
                }
                if (sawRepetition) {
                    properties |= HAS_REPEATED_CHILD_ELEMENTS;
                }
            }
            // Each cast is tried only while its bit is still clear, so once any value has failed
            // no further parsing is done for that name.
            if (textChildren == 1) {
                if ((properties & NOT_CASTABLE_TO_BOOLEAN) == 0) {
                    if (BooleanValue.fromString(soleTextNode.getUnicodeStringValue()) is ValidationFailure) {
                        properties |= NOT_CASTABLE_TO_BOOLEAN;
                    }
                }

                if ((properties & NOT_CASTABLE_TO_NUMERIC) == 0) {
                    // Numeric castability means the text parses as a double.
                    var xsDouble = StringToDouble11.getInstance();
                    if (xsDouble.convertString(soleTextNode.getUnicodeStringValue()) is ValidationFailure) {
                        properties |= NOT_CASTABLE_TO_NUMERIC;
                    }
                }
            }
            else {
                // Zero or several text children, such as whitespace between child elements, rule
                // out a typed simple value.
                properties |= NOT_CASTABLE_TO_BOOLEAN;
                properties |= NOT_CASTABLE_TO_NUMERIC;
            }

        }

        return properties;
    }

    /// <summary>
    /// Applies the same negative castability bits as for elements, merged across every occurrence
    /// of the attribute name; the entry is always written, so each seen attribute name gets a
    /// record.
    /// </summary>
    private void updateAttributeProperties(NodeInfo attribute, IntToIntHashMap properties) {
        int name = attribute.getFingerprint();
        int old = 0;
        if (properties.contains(name)) {
            old = properties.get(name);
        }
        if ((old & NOT_CASTABLE_TO_BOOLEAN) == 0) {
            if (BooleanValue.fromString(attribute.getUnicodeStringValue()) is ValidationFailure) {
                old |= NOT_CASTABLE_TO_BOOLEAN;
            }
        }

        if ((old & NOT_CASTABLE_TO_NUMERIC) == 0) {
            var xsDouble = StringToDouble11.getInstance();
            if (xsDouble.convertString(attribute.getUnicodeStringValue()) is ValidationFailure) {
                old |= NOT_CASTABLE_TO_NUMERIC;
            }
        }

        properties.put(name, old);
    }

    /// <summary>
    /// Checks in order: no child elements and no text gives empty; text without child elements
    /// gives simple; child elements with only whitespace text give list when one name repeats,
    /// sequence when names repeat with variety, and record otherwise; non-whitespace text beside
    /// child elements gives mixed. Attributes add -plus only to empty, simple and list. E.g.
    /// &lt;a&gt;&lt;b/&gt;&lt;b/&gt;&lt;/a&gt; has repetition and no variety, so it yields list.
    /// </summary>
    public static string getInferredLayout(int properties) {
        bool hasAttributes = (properties & HAS_ATTRIBUTES) != 0;
        bool hasChildElements = (properties & HAS_CHILD_ELEMENTS) != 0;
        bool hasVariedText = (properties & HAS_WHITESPACE_TEXT_NODES) != 0;
        bool hasNonwhiteText = (properties & HAS_NON_WHITESPACE_TEXT_NODES) != 0;
        bool hasVariedChildren = (properties & HAS_DIVERSE_CHILD_ELEMENTS) != 0;
        bool hasRepeatedChildren = (properties & HAS_REPEATED_CHILD_ELEMENTS) != 0;

        if (!hasChildElements && !hasVariedText && !hasNonwhiteText) {
            return hasAttributes ? "empty-plus" : "empty";
        }
        if (!hasChildElements) {
            return hasAttributes ? "simple-plus" : "simple";
        }
        if (!hasNonwhiteText) {
            if (hasRepeatedChildren && !hasVariedChildren) {
                return hasAttributes ? "list-plus" : "list";
            }
            return hasRepeatedChildren ? "sequence" : "record";
        }
        return "mixed";
    }
}
