using System;
using System.Collections.Generic;
using Saxon.Ejava.util;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.type;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.serialize;

/**
 * AttributeSorter is a ProxyReceiver that sorts the attributes of an element into a defined order.
 */

public class AttributeSorter : ProxyReceiver {

    /**
    * Create an AttributeSorter
    *
    * @param next the next receiver in the pipeline
    */

    public AttributeSorter(Receiver next) : base(next) { }

    /**
     * Attribute order established at setOutputProperties time. If the relative order of two attributes
     * is defined in this map, that order is used. Otherwise, the ordering defined by the
     * specification applies.
     */
    private IDictionary<NodeName, int> knownAttributes;

    /**
     * A value between the order values of attributes with defined order, and attributes without
     * defined order
     */
    private const int MIDDLE_GROUND = 10000000;

    /**
     * Set the properties for the attribute sorter
     *
     * @param details the output properties
     */

    public void setOutputProperties(Properties details) {
        String attributeList;
        // Canonical output ignores attribute-order, so every attribute falls back to ordering by
        // namespace URI and then local name.
        if ("yes".Equals(details.getProperty("canonical"))) {
            attributeList = "";
        } else {
            attributeList = details.getProperty("{http://saxon.sf.net/}attribute-order");
            if (attributeList == null) {
                attributeList = "";
            }
        }

        knownAttributes = new Dictionary<NodeName, int>();
        int pos = 0;
        // Listed names are numbered 0, 1, 2 in order, and "*" jumps the counter by MIDDLE_GROUND.
        // For example, "a * b" gives a=0 and b=10000001. Unlisted attributes rank as 10000000, so
        // the order is a, then the unlisted ones, then b.
        StringTokenizer tok = new StringTokenizer(attributeList, " \t\n\r", false);
        while (tok.hasMoreTokens()) {
            String s = tok.nextToken();
            if (s.Equals("*")) {
                pos += MIDDLE_GROUND;
            } else {
                // Each token is a Clark name, either {uri}local or just local.
                StructuredQName q = StructuredQName.fromClarkName(s);
                knownAttributes.Put(new FingerprintedQName("", q.getNamespaceUri(), q.getLocalPart()), pos++);
            }
        }
    }

    /**
     * The startElement event does the work of sorting the attribute list,
     * before passing it to the underlying receiver.
     */

    public override void startElement(
            NodeName elemName, SchemaType type, AttributeMap attributesIn,
            NamespaceMap namespaces, Location location, int properties) {
        // With zero or one attribute there is nothing to sort, so the attributes pass through
        // unchanged.
        if (attributesIn.size() <= 1) {
            nextReceiver.startElement(elemName, type, attributesIn, namespaces, location, properties);
            return;
        }

        List<AttributeInfo> list = attributesIn.asList();

        ListUtils.Sort(list, (a, b) => {
                NodeName qa = a.getNodeName();
                NodeName qb = b.getNodeName();
                
                // Int32.MinValue marks an unlisted name. Listed positions are never negative, so
                // the marker cannot clash with them.
                int oa = knownAttributes.GetOrDefault(qa, Int32.MinValue);
                int ob = knownAttributes.GetOrDefault(qb, Int32.MinValue);
                if (oa != Int32.MinValue) {
                    if (ob == Int32.MinValue) {
                        // A listed name is compared with an unlisted one as if the unlisted name
                        // held position MIDDLE_GROUND.
                        return oa.CompareTo(MIDDLE_GROUND);
                    }
                    return oa.CompareTo(ob);
                }

                if (ob != Int32.MinValue) {
                    return MIDDLE_GROUND.CompareTo(ob);
                }

                // Two unlisted names are ordered by ordinal comparison of the namespace URI, then
                // of the local name, so the order does not depend on culture.
                int cat = string.Compare(qa.getNamespaceUri().ToString(), qb.getNamespaceUri().ToString(), StringComparison.Ordinal);
                    
                if (cat == 0) {
                    cat = String.CompareOrdinal(qa.getLocalPart(), qb.getLocalPart());
                }

                return cat;
            }
        );

        AttributeMap newAtts = SequenceTool.attributeMapFromList(list);
        nextReceiver.startElement(elemName, type, newAtts, namespaces, location, properties);
    }

}
