/*
 * Compiles an xs:list element into the list derivation of its containing simple type.
 * prepareAttributes marks the type as derived by list, resolves an itemType attribute to a type
 * reference and compiles an optional saxon:separator regular expression. validate checks that the
 * item type is given by exactly one of the attribute or an inline simpleType child. postValidate
 * then points the item type reference at that inline type.
 */
using System;
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.regex;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.schema.sdoc
{
    public class XSDList : SchemaElement
    {
        private SimpleTypeDefinition typeDefinition;
        private bool foundItemType = false;

        public XSDList() {}

        protected internal override void prepareAttributes()
        {
            // The containing simple type is shared with the enclosing element; this element only
            // fills in its list properties.
            typeDefinition = getContainingSimpleType();
            typeDefinition.setDerivationMethodName("list");
            AttributeMap atts = attributes();
            string[] permitted = {"id", "itemType"};
            allowAttributes(atts, permitted);
            processId();

            string itemTypeAtt = atts.getValue(NamespaceUri.NULL, "itemType");
            if (itemTypeAtt != null) {
                foundItemType = true;
                int type;
                try {
                    type = getFingerprint(itemTypeAtt, 0);
                } catch (SchemaException err) {
                    error(err.Message);
                    return;
                }
                // A few fingerprints are singled out: two draw only a non-interoperability warning
                // and four are reported as errors. In each case the reference is still recorded
                // below.
                if (type == 634 ||
                    type == 633) {
                    warning("Type " + itemTypeAtt + " is recognized by Saxon but is not interoperable");
                } else if (type == 573 ||
                    type == 631 ||
                    type == 630 ||
                    type == 531) {
                    error("Type " + itemTypeAtt + " cannot be used as an item type");
                }
                TypeReference typeRef = new TypeReference(type, getConfiguration(), this);
                typeDefinition.setItemTypeReference(typeRef);
            }

            // The separator is compiled with the XSD11 regex dialect and no flags, and any
            // compiler warnings are passed on as schema warnings.
            string separator = atts.getValue(NamespaceUri.SAXON, "separator");
            if (separator != null) {
                IList<string> warnings = new List<string>();
                try {
                    RegularExpression regex = getConfiguration().compileRegularExpression
                        (StringView.tidy(separator), "", "XSD11", warnings);
                    // A separator that can match the empty string is reported, but it is still
                    // installed as the token separator.
                    if (regex.matches(EmptyUnicodeString.getInstance())) {
                        error("The regular expression in saxon:separator must not be one that matches a zero-length string");
                    }
                    foreach (string s in warnings) {
                        warning(s);
                    }
                    typeDefinition.setTokenSeparator(regex);
                } catch (XPathException ex) {
                    error("Error in saxon:separator regular expression: " + ex.Message);
                }

            }

        }

        /// <summary>
        /// The annotation must come first and appear at most once; at most one simpleType is
        /// allowed, and never together with itemType.
        /// </summary>
        public override void validate(SchemaCompiler compiler)
        {
            bool gotAnnotation = false;
            bool gotType = false;

            foreach (NodeInfo child in children()) {
                switch (child.getFingerprint()) {
                    case StandardNames.XSD_ANNOTATION:
                        if (gotType) {
                            mustBeFirstElement("annotation");
                        }
                        if (gotAnnotation) {
                            duplicateElement("annotation");
                        }
                        gotAnnotation = true;
                        break;

                    case StandardNames.XSD_SIMPLE_TYPE:
                        if (foundItemType) {
                            mutuallyExclusiveElementAndAttribute("simpleType", "itemType");
                        }
                        if (gotType) {
                            duplicateElement("simpleType");
                        }
                        gotType = true;
                        break;

                    default:
                        illegalElement(child);
                        break;
                }
            }

            if (!foundItemType && !gotType) {
                string message =
                "A <list> element must either have an @itemType attribute or a <simpleType> child";
                error(message);
            }
        }

        /// <summary>
        /// For an inline simpleType child, the reference is built from that type's fingerprint and
        /// given the definition directly as its target.
        /// </summary>
        public override void postValidate(SchemaCompiler compiler)
        {
            foreach (NodeInfo child in children()) {
                if (child.getFingerprint() == StandardNames.XSD_SIMPLE_TYPE) {
                    SimpleTypeDefinition type = ((XSDSimpleType)child).getSimpleTypeDefinition();
                    TypeReference ref1 = new TypeReference(type.getFingerprint(), getConfiguration(), child);
                    ref1.setTarget(type);
                    typeDefinition.setItemTypeReference(ref1);
                }
            }
        }

    }
}
