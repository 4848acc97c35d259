using System;
using Saxon.Eej.config;
using Saxon.Ejava.lang;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.z;
namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// An element wildcard appearing within a content model
    /// </summary>
    public class ElementWildcard : Particle
    {
        /// <summary>
        /// Holds the namespace constraint and processContents mode; this particle adds only the
        /// occurrence bounds.
        /// </summary>
        private Wildcard wildcard;
        public ElementWildcard(EnterpriseConfiguration config)
        {
            wildcard = new Wildcard(config);
            setConfiguration(config);
        }

        /// <summary>
        /// Copy an element wildcard
        /// </summary>
        /// <returns>the copy</returns>
        public ElementWildcard copy()
        {
            var w = new ElementWildcard(getConfiguration());
            // The copy shares the same Wildcard object, so changes made through either particle
            // are seen by both.
            w.wildcard = wildcard;  // Shared: not clear whether this is always right
            w.setMinOccurs(getMinOccurs());
            w.setMaxOccurs(getMaxOccurs());
            return w;
        }

        /// <summary>
        /// Takes its configuration from the supplied wildcard, which therefore must not be null.
        /// </summary>
        public ElementWildcard(Wildcard wc)
        {
            wildcard = wc;
            setConfiguration(wc.getConfiguration());
        }

        public void setWildcard(Wildcard wildcard)
        {
            this.wildcard = wildcard;
        }

        public Wildcard getWildcard()
        {
            return wildcard;
        }

        public override bool isEmptiable()
        {
            return getMinOccurs() == 0;
        }

        public override bool isPointless(ModelGroup container)
        {
            return false;
        }

        public override Term getTerm()
        {
            return wildcard;
        }

        /// <summary>
        /// Nothing here refers to other components, so fixup always succeeds.
        /// </summary>
        public override bool fixup(SchemaCompiler compiler)
        {
            setFixupStatus(SchemaValidationStatus.VALIDATED);
            return true;
        }

        public override void compile(SchemaCompiler compiler)
        {
            // no action
        }


        /// <summary>
        /// Get the type to be assigned to an element named in this element wildcard
        /// </summary>
        /// <param name="elementName">the name of the element named in the instance document. 
        /// Or null, if the name is unknown.</param>
        /// <param name="schema">the schema in use</param>
        /// <returns>the type to be assigned to the element in the instance document. May be null,
        /// if the name of the element is not permitted.</returns>
        public override SchemaType getElementParticleType(int elementName, Schema schema)
        {
            // The name is first checked against the namespace constraint; a non-matching name gets
            // null.
            if (wildcard.matches(elementName, true, schema, (UserComplexType)null)) {
                // skip: the content is never validated, so any matching element is typed as
                // xs:anyType.
                if (wildcard.getProcessContents().Equals("skip")) {
                    return AnyType.INSTANCE;
                } else if (wildcard.getProcessContents().Equals("strict")) {
                    // strict: a matching name with no global declaration cannot be validated, so
                    // null is returned.
                    var decl = (ElementDecl)schema.getElementDecl(elementName);
                    if (decl == null) {
                        return null;
                    }
                    try {
                        return decl.getType();
                    } catch (MissingComponentException e) {
                        throw new IllegalStateException(e.Message);
                    }
                } else {
                    // lax: undeclared elements are allowed and typed as xs:anyType; declared ones
                    // take their declared type.
                    var decl = (ElementDecl)schema.getElementDecl(elementName);
                    if (decl == null) {
                        return AnyType.INSTANCE;
                    }
                    try {
                        return decl.getType();
                    } catch (MissingComponentException e) {
                        throw new IllegalStateException(e.Message);
                    }
                }
            } else {
                return null;
            }
        }

        /// <summary>
        /// Test whether the particle is an element particle for the specified elementName,
        /// and if so, what its cardinality is - specifically, can it occur zero times?
        /// </summary>
        /// <param name="elementName">the element name in question</param>
        /// <param name="schema">the schema in use</param>
        /// <returns>the cardinality of the element particle for elements of the given name within this
        /// particle; return {@link StaticProperty#EMPTY} if the element name is not part of the permitted
        /// content represented by this particle</returns>
        public override int getElementParticleCardinality(int elementName, Schema schema)
        {
            if (wildcard.matches(elementName, true, schema, (UserComplexType)null))
            {
                return computeParticleCardinality(getMinOccurs(), getMaxOccurs());
            }
            else
            {
                return StaticProperty.EMPTY;
            }
        }

        /// <summary>
        /// Ask whether this particle permits any element at all, that is, whether it is equivalent to {@code <xsd:any/>}
        /// </summary>
        /// <returns>true if this particle can match any element, subject to a limit on the cardinality</returns>
        public override bool containsElementWildcard()
        {
            return true;
        }


        /// <summary>
        /// For each element seen while traversing the model group, add to a results
        /// set each distinct element name if it does not already appear there.
        /// <p>Note that when this method encounters a wildcard, it does not
        /// attempt to find or add the element names in that wildcard.</p>
        /// </summary>
        /// <param name="schema">the schema</param>
        /// <param name="result">The result set to which element names that are not
        ///               already present there should be added.</param>
        /// <param name="ignoreWildcards">true if element wildcards should be ignored (when
        ///               allElements() is called to support xs:sequence); false if wildcards should be
        ///               recorded as such (when the method is called to search for conflicts)</param>
        public override void gatherAllPermittedElements(Schema schema, IntHashSet result, 
            bool ignoreWildcards)
        {
            if (!ignoreWildcards)
            {
                // A wildcard cannot be listed by name, so -1 is added to mark that some wildcard
                // is present.
                result.add(-1);
            }
        }



        /// <summary>
        /// Validate the element wildcard, checking all constraints that are not dependent on references to other schema components.
        /// </summary>
        /// <param name="compiler">The schema compiler</param>
        /// <returns>True if there are no validation errors.</returns>
        public override bool validate(SchemaCompiler compiler)
        {
            return wildcard.validate(compiler);
        }

        public override void serializeParticle(SchemaModelSerializer serializer)
        {
            // The id is taken before the element is started, so that any output getId produces is
            // not written inside this element.
            var id = serializer.getId(wildcard, false);
            serializer.startElement("elementWildcard");
            serializer.emitAttribute("minOccurs", "" + getMinOccurs());
            serializer.emitAttribute("maxOccurs", getMaxOccurs() >= 0 ? "" + getMaxOccurs() : "unbounded");
            serializer.emitAttribute("ref", id);
            serializer.endElement();
        }

        /**
     * Get a FunctionItem which, when called, will return a map containing the properties of this
     * Wildcard term. This will be the wildcard itself, unless it is a copy of a wildcard
     * that is declared in some other context.
     *
     * @return a map item containing the properties of this term.
     */

        public FunctionItem getTermComponentAsFunction()
        {
            return wildcard.getComponentAsFunction();
        }
    }
}
