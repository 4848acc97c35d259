/*
 * Filters the event stream of a schema document as it passes to the next receiver, applying the
 * schema versioning attributes (minVersion, maxVersion, typeAvailable, typeUnavailable,
 * facetAvailable, facetUnavailable) of each element against the compiler's XSD language version
 * and built-in knowledge. An element whose conditions call for omission is dropped with its whole
 * subtree, tracked by a depth counter that startElement raises and endElement lowers. If the
 * omitted element is xs:schema, the schema element itself is kept but all its child elements are
 * dropped. Comments and processing instructions are never passed on. Bad attribute values are
 * reported as they are met, and an exception is raised only at endDocument.
 */
using Saxon.Hej.value;

namespace Saxon.Eej.ee.schema.sdoc {
    using System = Saxon.Ejava.lang;
    using Location = Saxon.Hej.s9api.Location;
    using StringView = Saxon.Hej.str.StringView;
    using UnicodeString = Saxon.Hej.str.UnicodeString;
    using Configuration = Saxon.Hej.Configuration;
    using Tokenizer = Saxon.Hej.value.Whitespace.Tokenizer;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.type;

    /**
     * This ProxyReceiver processes any attributes in the schema versioning namespace on an element
     * node. It may also filter the content of the element depending on the xsd:minVersion/xsd:maxVersion
     * values.
     */

    public class VersionControlFilter : ProxyReceiver {
        /// <summary>
        /// Compared against each element name to tell whether an omitted element is the schema
        /// element itself.
        /// </summary>
        private static readonly FingerprintedQName XS_SCHEMA =
            new FingerprintedQName("xs", NamespaceUri.SCHEMA, "schema", StandardNames.XS_SCHEMA);

        private readonly SchemaCompiler compiler;
        /// <summary>
        /// Zero means events pass through; a value n above zero means the filter is n element
        /// levels deep inside an omitted subtree.
        /// </summary>
        private int depthOfHole;
        /// <summary>
        /// Once set, every later startElement opens a hole, so only the xs:schema element and text
        /// directly inside it reach the next receiver.
        /// </summary>
        private bool emptySchemaElement = false;

        /// <summary>
        /// The processor's version as a decimal, compared numerically with minVersion and
        /// maxVersion values.
        /// </summary>
        private readonly DecimalValue thisVersion;
        private readonly bool isXSD11;
        /// <summary>
        /// Set when any versioning attribute fails to parse; checked at endDocument.
        /// </summary>
        private bool foundErrors = false;

        /**
         * Create a Receiver to remove attributes in the schema versioning namespace
         *
         * @param compiler the schema compiler
         * @param next     The next receiver in the pipeline
         */

        public VersionControlFilter(SchemaCompiler compiler, Receiver next)
            : base(next) {
            this.compiler = compiler;
            int version = compiler.getLanguageVersion();
            // Any language version other than XSD10 is treated as 1.1 here, while isXSD11 holds
            // only for exactly XSD11.
            thisVersion = new BigDecimalValue(Singulink.Numerics.BigDecimal.Parse(
                version == Configuration.XSD10 ? "1.0" : "1.1", NumberStyles.Number, CultureInfo.InvariantCulture));
            isXSD11 = version == Configuration.XSD11;
        }

        public override void open() {
            nextReceiver.open();
        }

        /**
         * Handle an element start event, filtering out any attributes in the schema versioning namespace
         * and controlling whether the element will appear in the output
         */

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                Location location, int properties) {
            // Checked before depthOfHole, so after an emptied xs:schema each child opens a hole of
            // depth 1, which its matching endElement closes again.
            if (emptySchemaElement) {
                depthOfHole++;
                return;
            }

            if (depthOfHole == 0) {
                bool doOmit = false;
                bool foundVC = false;

                foreach (AttributeInfo att in attributes) {
                    NodeName attName = att.getNodeName();
                    // Attributes in other namespaces take no part in the decision.
                    if (attName.hasURI(NamespaceUri.SCHEMA_VERSIONING)) {
                        String local = attName.getLocalPart();
                        try {
                            switch (local) {
                                case "minVersion": {
                                    DecimalValue minVersion = parseDecimalValue(att.getValue());
                                    // For example an XSD 1.0 processor meeting minVersion="1.1"
                                    // finds 1.0 < 1.1 and omits the element.
                                    if (thisVersion.compareTo(minVersion) < 0) {
                                        doOmit = true;
                                        foundVC = true;
                                    }
                                    break;
                                }
                                case "maxVersion": {
                                    // official rule
                                    DecimalValue maxVersion = parseDecimalValue(att.getValue());
                                    // maxVersion is exclusive: maxVersion="1.1" omits the element
                                    // on a 1.1 processor but keeps it on 1.0.
                                    if (thisVersion.compareTo(maxVersion) >= 0) {
                                        doOmit = true;
                                        foundVC = true;
                                    }
                                    break;
                                }
                                case "typeAvailable": {
                                    // The element is omitted as soon as one listed name is not a
                                    // built-in type known to this processor.
                                    ISet<StructuredQName> requiredTypes = parseListOfQNames(att.getValue(), namespaces);
                                    foreach (StructuredQName q in requiredTypes) {
                                        if (!isAutomaticallyKnownTypeName(q)) {
                                            doOmit = true;
                                            foundVC = true;
                                            break;
                                        }
                                    }
                                    break;
                                }
                                case "typeUnavailable": {
                                    ISet<StructuredQName> forbiddenTypes = parseListOfQNames(att.getValue(), namespaces);
                                    // Starts as omitted and is kept once any listed name is
                                    // unknown, so the element is omitted only when every listed
                                    // type is known, including when the list is empty.
                                    doOmit = true;
                                    foreach (StructuredQName q in forbiddenTypes) {
                                        if (!isAutomaticallyKnownTypeName(q)) {
                                            doOmit = false;
                                            foundVC = true;
                                            break;
                                        }
                                    }
                                    break;
                                }
                                case "facetAvailable": {
                                    ISet<StructuredQName> requiredFacets = parseListOfQNames(att.getValue(), namespaces);
                                    foreach (StructuredQName q in requiredFacets) {
                                        if (!isKnownFacetName(q)) {
                                            doOmit = true;
                                            foundVC = true;
                                            break;
                                        }
                                    }
                                    break;
                                }
                                case "facetUnavailable": {
                                    ISet<StructuredQName> forbiddenFacets = parseListOfQNames(att.getValue(), namespaces);
                                    // Same inverted logic as typeUnavailable, applied to facet
                                    // names.
                                    doOmit = true;
                                    foreach (StructuredQName q in forbiddenFacets) {
                                        if (!isKnownFacetName(q)) {
                                            doOmit = false;
                                            foundVC = true;
                                            break;
                                        }
                                    }
                                    break;
                                }
                                default:
                                    // An unrecognized versioning attribute only warns; it does not
                                    // affect whether the element is kept.
                                    compiler.warning("Unrecognized attribute name " + attName, "SXSD1014", location);
                                    break;

                            }
                            if (doOmit) {
                                // Leaves the attribute loop, so later versioning attributes on
                                // this element are not examined.
                                break; // processing the element is now completely pointless
                            }
                        } catch (XPathException e) {
                            // Errors are collected rather than thrown here so that every bad value
                            // in the document can be reported; the exception comes from
                            // endDocument.
                            compiler.error("Invalid value for attribute " + attName + ": " + e.Message, location);
                            foundErrors = true;

                        }
                    }
                }
                if (doOmit) {
                    // note this condition can be triggered not only by a minVersion or maxVersion attribute, but also
                    // by the typeXXX and facetXXX attributes
                    if (elemName.Equals(XS_SCHEMA)) {
                        emptySchemaElement = true;
                    } else {
                        // The omitted element's own startElement is not forwarded; its matching
                        // endElement brings the count back to zero and is also swallowed.
                        depthOfHole = 1;
                        return;
                    }
                }
                // else fall through
            } else {
                // A nested element inside an omitted subtree only deepens the hole.
                depthOfHole++;
                return;
            }

            // fall through if we didn't discard this element

            nextReceiver.startElement(elemName, type, attributes, namespaces, location, properties);

        }

        /**
         * End of element
         */

        public override void endElement() {
            if (depthOfHole > 0) {
                // Closes one level of the hole; the endElement of the element that opened the hole
                // brings depthOfHole to zero and is not forwarded.
                depthOfHole--;
            } else {
                nextReceiver.endElement();
            }
        }

        /**
         * Character data
         */

        public override void characters(UnicodeString chars, Location locationId, int properties) {
            // Text inside an omitted subtree is discarded.
            if (depthOfHole == 0) {
                nextReceiver.characters(chars, locationId, properties);
            }
        }

        /**
         * Processing Instruction
         */

        public override void processingInstruction(String target, UnicodeString data, Location locationId, int properties) {
            // no-op
        }

        /**
         * Output a comment
         */

        public override void comment(UnicodeString chars, Location locationId, int properties) {
            // no-op
        }

        public override void endDocument() {
            // The downstream pipeline is completed before the collected errors are raised.
            base.endDocument();
            if (foundErrors) {
                throw new XPathException("One or more errors were found in the content of schema versioning attributes");
            }
        }

        private DecimalValue parseDecimalValue(String value) {
            // Yields a decimal so that comparisons are numeric, e.g. "1.10" compares equal to 1.1.
            return (DecimalValue)BigDecimalValue.makeDecimalValue(value, true).asAtomic();
        }

        private ISet<StructuredQName> parseListOfQNames(String value, NamespaceResolver resolver) {
            // The value is split on whitespace and each token resolved as a lexical QName against
            // the element's namespace bindings; repeated names collapse in the set.
            ISet<StructuredQName> set = new HashSet<StructuredQName>(4);
            Tokenizer tok = new Tokenizer(StringView.tidy(value));
            StringValue av;
            while ((av = (StringValue)tok.next()) != null) {
                StructuredQName q = StructuredQName.fromLexicalQName(av.getStringValue(), true, 0, resolver);
                set.Add(q);
            }
            return set;
        }

        private bool isKnownFacetName(StructuredQName name) {
            String local = name.getLocalPart();
            // Known facets are the XSD facet names valid for the current language version, plus
            // the one Saxon-namespace name accepted below.
            if (name.hasURI(NamespaceUri.SCHEMA) && Facet.isFacetName(local, isXSD11 ? Configuration.XSD11 : Configuration.XSD10)) {
                return true;
            }
            if (name.hasURI(NamespaceUri.SAXON)) {
                return local.Equals("preprocess");
            }
            return false;
        }

        private bool isAutomaticallyKnownTypeName(StructuredQName name) {
            // check whether the type of the given name is known anyway by inbuilt knowledge
            int fp = StandardNames.getFingerprint(name.getNamespaceUri(), name.getLocalPart());
            // A fingerprint of -1 means the name is not a standard name, so it cannot be a
            // built-in type.
            if (fp != -1) {
                // xs:error counts as known only under XSD 1.1.
                if (BuiltInType.getSchemaType(fp) != null && (isXSD11 || fp != StandardNames.XS_ERROR)) {
                    return true;
                }
            }
            return false;
        }

    }
}
