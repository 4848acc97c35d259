/*
 * Compiles xs:key, xs:unique and xs:keyref elements into identity constraints, or records a
 * reference to one declared elsewhere when @ref is used. prepareAttributes resolves the name,
 * creates the Key, Unique or KeyRef object and registers it with the schema. validate checks the
 * selector and field children, and postValidate attaches the compiled selector and fields of those
 * children to the constraint. getIdentityConstraint wraps the result in an
 * IdentityConstraintReference.
 */
using Saxon.Eej.config;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema.sdoc
{
    public class XSDIdentityConstraint : SchemaElement
    {
        private bool isRef = false;
        private StructuredQName constraintName;
        private IdentityConstraint identityConstraint;

        
        public XSDIdentityConstraint() {}


        
        protected internal override void prepareAttributes()
        {
            AttributeMap atts = attributes();

            // Only xs:keyref may carry @refer.
            if (getFingerprint() == StandardNames.XSD_KEYREF) {
                string[] permitted = { "id", "name", "ref", "refer" };
                allowAttributes(atts, permitted);
            } else {
                string[] permitted = { "id", "name", "ref" };
                allowAttributes(atts, permitted);
            }

            processId();

            checkMutuallyExclusiveAttributes("ref", "name");
            checkMutuallyExclusiveAttributes("ref", "refer");

            string refAtt = atts.getValue(NamespaceUri.NULL, "ref");
            StructuredQName name;

            if (refAtt != null) {
                // A reference is reported as an error unless XSD 1.1 is enabled, but the name is
                // still resolved so checking can continue.
                if (getXSDSchemaElement().getSchemaCompiler().getLanguageVersion() == 10) {
                    error("The @ref attribute cannot be used on an integrity constraint unless XSD 1.1 is enabled");
                }
                name = getComponentName(refAtt, 0);
                isRef = true;
            } else {
                string nameAtt = atts.getValue(NamespaceUri.NULL, "name");
                if (nameAtt == null) {
                    missingAttribute("name");
                    // A placeholder name, such as saxon-error-key-name for an xs:key, lets
                    // compilation go on after the missing attribute is reported.
                    nameAtt = "saxon-error-" + getLocalPart() + "-name";
                }
                name = getComponentName(nameAtt, 1);

                if (getFingerprint() == StandardNames.XSD_KEYREF) {
                    string att = atts.getValue(NamespaceUri.NULL, "refer");
                    if(att == null){
                        missingAttribute("refer");
                        return;
                    }
                    StructuredQName refName;
                    try {
                        // An unresolvable refer name becomes the invalid-name placeholder after
                        // the error is reported.
                        refName = getComponentName(att, 0);
                    } catch (SchemaException err) {
                        refName = StandardNames.SQ_XS_INVALID_NAME;
                        error(err.Message);
                    }
                    identityConstraint = new KeyRef(getConfiguration(), refName);
                } else if (getFingerprint() == StandardNames.XSD_UNIQUE) {
                    identityConstraint = new Unique();
                } else {
                    identityConstraint = new Key();
                }
                PreparedSchema schema = getSchema();
                identityConstraint.setConfiguration(getConfiguration());
                identityConstraint.setLocator(this);
                identityConstraint.setConstraintName(name);
                // The duplicate check runs before registration; a clash is reported, and
                // addIdentityConstraint is still called.
                if (schema.getIdentityConstraint(name) != null) {
                    duplicate("identity constraint", name);
                }
                schema.addIdentityConstraint(identityConstraint);
            }
            constraintName = name;
        }

        public bool isReference()
        {
            return isRef;
        }

        /// <summary>
        /// Returns null when no name was resolved, or when a declaration has no constraint object.
        /// For a reference no target is set here; for a declaration the target is the constraint
        /// built in prepareAttributes.
        /// </summary>
        public IdentityConstraintReference getIdentityConstraint()
        {
            if (constraintName == null) {
                return null;
            }
            IdentityConstraintReference ifd = new IdentityConstraintReference(constraintName, getFingerprint(),
                                                                              getConfiguration(), this);

            if (isRef) {
                return ifd;
            }

            if (identityConstraint == null) {
                return null;
            }
            ifd.setTarget(identityConstraint);
            return ifd;
        }

        /// <summary>
        /// The children must be one optional annotation first, then exactly one selector before any
        /// field. A reference must have neither a selector nor a field; a declaration must have
        /// both.
        /// </summary>
        public override void validate(SchemaCompiler compiler)
        {
            bool seenAnnotation = false;
            bool seenSelector = false;
            bool seenField = false;
            foreach (NodeInfo child in children()) {
                switch (child.getFingerprint()) {
                    case StandardNames.XSD_ANNOTATION:
                        if (seenAnnotation) {
                            duplicateElement("annotation");
                        }
                        if (seenSelector || seenField) {
                            mustBeFirstElement("annotation");
                        }
                        seenAnnotation = true;
                        break;

                    case StandardNames.XSD_SELECTOR:
                        if (seenField) {
                            mustPrecede("selector", "field");
                        }
                        if (seenSelector) {
                            duplicateElement("selector");
                        }
                        seenSelector = true;
                        break;
                    
                    // Any number of fields is allowed, so no duplicate check is made.
                    case StandardNames.XSD_FIELD:
                        seenField = true;
                        break;
                    
                    default:
                        illegalElement(child);
                        break;
                }
            }

            if (isRef) {
                if (seenSelector) {
                    mutuallyExclusiveElementAndAttribute("selector", "ref");
                }
                if (seenField) {
                    mutuallyExclusiveElementAndAttribute("field", "ref");
                }
            } else {
                if (!seenSelector) {
                    missingChildElement("selector");
                }
                if (!seenField) {
                    missingChildElement("field");
                }
            }

        }
        
        /// <summary>
        /// Does nothing for a reference. Fields are added to the constraint in document order.
        /// </summary>
        public override void postValidate(SchemaCompiler compiler)
        {
            if (identityConstraint == null) {
                return;
            }
            
            foreach (NodeInfo child in children()) {
                switch (child.getFingerprint()) {
                    case StandardNames.XSD_ANNOTATION:
                        break;
                    case StandardNames.XSD_SELECTOR:
                        IdentitySelector ifs = ((XSDFieldOrSelector)child).getIdentitySelector();
                        identityConstraint.setSelector(ifs);
                        break;
                    case StandardNames.XSD_FIELD:
                        IdentityField iff = ((XSDFieldOrSelector)child).getIdentityField();
                        identityConstraint.addField(iff);
                        if (child.getAttributeValue(NamespaceUri.SAXON, "order") != null) {
                            // saxon:order is reported on any constraint other than xs:unique, yet
                            // the constraint is still marked as ordered.
                            if (getFingerprint() != StandardNames.XSD_UNIQUE) {
                                error("saxon:order is allowed only on a field of xs:unique");
                            }
                            identityConstraint.setOrdered(true);
                        }
                        break;
                }
            }
        }
        
    }
}
