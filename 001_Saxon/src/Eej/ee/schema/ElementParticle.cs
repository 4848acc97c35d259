using System;
using System.Collections.Generic;
using Saxon.Eej.config;
using Saxon.Ejava.lang;
using Saxon.Ejavax.xml.transform;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;
using Saxon.Hej.z;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// An element particle, that is, an element reference within a content model
    /// </summary>
    public class ElementParticle : Particle
    {
        /// <summary>
        /// A new particle occurs exactly once until the caller changes minOccurs or maxOccurs.
        /// </summary>
        public ElementParticle(EnterpriseConfiguration config, SourceLocator locator)
        {
            setMinOccurs(1);
            setMaxOccurs(1);
            setLocator(locator);
            setConfiguration(config);
            // Places this particle in the element symbol space used when its target component name
            // is resolved.
            symbolSpace = 801;
        }

        /// <summary>
        /// Copy an element particle.
        /// </summary>
        /// <returns>the copy</returns>
        public ElementParticle copy()
        {
            // The copy carries no locator, so diagnostics raised against it have no source
            // position.
            var part = new ElementParticle(getConfiguration(), null);
            part.setTargetComponentName(getTargetComponentName());
            // The copy refers to the same declaration object as this particle, and the cast fails
            // if the target is not an ElementDecl.
            part.setReference((ElementDecl)target);
            part.setMinOccurs(getMinOccurs());
            part.setMaxOccurs(getMaxOccurs());
            return part;
        }

        /// <summary>
        /// Get the display name of the particle
        /// </summary>
        /// <returns>The display name, as an EQName</returns>
        public string getDisplayName()
        {
            return getTargetComponentName().getDisplayName();
        }

        /// <summary>
        /// Get the URI of the element name
        /// </summary>
        /// <returns>the URI, or zero-length string if unqualified</returns>
        public NamespaceUri getNamespaceURI()
        {
            return getTargetComponentName().getNamespaceUri();
        }

        /// <summary>
        /// Get the local name of the element name
        /// </summary>
        /// <returns>the local part</returns>
        public string getName()
        {
            return getTargetComponentName().getLocalPart();
        }

        /// <summary>
        /// Get the element declaration referenced by this element particle
        /// </summary>
        /// <returns>the element declaration</returns>
        /// <exception cref="SchemaException">if the particle has not been fully resolved</exception>
        public ElementDecl getDeclaration()
        {
            return (ElementDecl)getTarget();
        }

        /// <summary>
        /// Set the element declaration referenced by this element particle
        /// </summary>
        /// <param name="declaration">the element declaration</param>
        public void setReference(ElementDecl declaration)
        {
            // The name is set before the target so that the particle holds both the declaration
            // and the component name it resolves through.
            setTargetComponentName(declaration.getComponentName());
            setTarget(declaration);
        }

        /// <summary>
        /// Only minOccurs matters here; the content of the referenced element plays no part.
        /// </summary>
        public override bool isEmptiable()
        {
            return getMinOccurs() == 0;
        }

        /// <summary>
        /// An element reference always contributes content, so it is never removed from its
        /// container.
        /// </summary>
        public override bool isPointless(ModelGroup container)
        {
            return false;
        }




        /**
     * Check that the referenced element declaration can be resolved.
     *
     * @param references components being checked for cycles
     * @param compiler the schema compiler
     * @throws MissingComponentException if the element declaration cannot be resolved
     */
        public override void lookForCycles(Stack<SchemaComponent> references, SchemaCompiler compiler)
        {
            // This tries to resolve the reference but gives no cycle check of its own; an
            // unresolved reference is reported as missing.
            tryToResolve(compiler, false);
            if(!isResolved()){
                throw new MissingComponentExceptionImpl(this);
            }
        }

        /// <summary>
        /// Fixup runs once: the status is set to VALIDATING before the declaration is fixed up, so
        /// a call that comes back into this particle sees a status other than UNVALIDATED and is
        /// not repeated.
        /// </summary>
        public override bool fixup(SchemaCompiler compiler)
        {
            var ok = true;
            if (getFixupStatus() == SchemaValidationStatus.UNVALIDATED)
            {
                setFixupStatus(SchemaValidationStatus.VALIDATING);
                var decl = (ElementDecl)PreparedSchema.validateReference(this, compiler, false);

                if (decl == null)
                {
                    setFixupStatus(SchemaValidationStatus.INVALID);
                    return false;
                }

                ok = decl.fixup(compiler);
            }
            // A particle that had already been fixed up (or was in progress) returns true and is
            // marked VALIDATED.
            setFixupStatus(SchemaValidationStatus.VALIDATED);
            return ok;
        }




        public override bool validate(SchemaCompiler compiler)
        {
            switch (getValidationStatus())
            {
                case SchemaValidationStatus.VALIDATED:
                    return true;
                case SchemaValidationStatus.INVALID:
                case SchemaValidationStatus.INCOMPLETE:
                    return false;
                // Returning true while VALIDATING lets recursive content models finish; the final
                // outcome is set by the outer call.
                case SchemaValidationStatus.VALIDATING:
                    return true;
            }

            if (!isResolved())
            {
                tryToResolve(compiler, false);
                if (!isResolved())
                {
                    // INCOMPLETE differs from INVALID: it means the reference could not yet be
                    // resolved, and later calls keep returning false.
                    setValidationStatus(SchemaValidationStatus.INCOMPLETE);
                    return false;
                }
            }

            setValidationStatus(SchemaValidationStatus.VALIDATING);
            var ok = getDeclaration().validate(compiler);
            // The status is always set here, so a later call returns early from the switch.
            setValidationStatus(ok ? SchemaValidationStatus.VALIDATED : SchemaValidationStatus.INVALID);
            return ok;
        }




        public override void compile(SchemaCompiler compiler)
        {
            // Compilation is skipped unless validation succeeded, because getDeclaration() would
            // fail on an unresolved particle.
            if (getValidationStatus() != SchemaValidationStatus.VALIDATED)
            {
                return;
            }
            var type = getDeclaration().getType();
            // if the type is anonymous, then we need to compile it separately from any other
            // types that use it. If the type is named, however, it will be compiled wherever it occurs.
            if (type is UserComplexType)
            {
                var complexType = (UserComplexType)type;
                compiler.getPreparedSchema().compileComplexType(compiler, complexType);
            }
        }



        public override Term getTerm()
        {
            return getDeclaration();
        }




        /**
     * Get the type to be assigned to an element in this position in the element structure.
     *
     * @param elementFingerprint the fingerprint of the element name (relevant when this particle
     *                           denotes a model group and the element name in question is to be found somewhere
     *                           within that model group).
     * @param schema the relevant Schema, in this context
     * @return the type of the element, or null if the content model for the parent element is
     * not a complext type
     */
        public override SchemaType getElementParticleType(int elementFingerprint, Schema schema)
        {
            try
            {
                // getTarget() may throw MissingComponentException; that is turned into
                // IllegalStateException because resolution is expected to be finished by now.
                var decl = (ElementDecl)getTarget();
                if (elementFingerprint == getTargetFingerprint()) {
                    return decl.getType();
                }

                // A name that differs from the head element can still match through its
                // substitution group; the member's own type is returned, not the head's.
                var members = ((PreparedSchema)schema).getSubstitutionGroupMembers(decl);
                foreach (ElementDecl d in members) {
                    if (d.getFingerprint() == elementFingerprint) {
                        return d.getType();
                    }
                }
                return null;
            } catch (MissingComponentException e) {
                throw new IllegalStateException(e.Message);
            }
        }

        /**
         * Test whether the particle includes an element particle in a given element name,
         * and if so, what its cardinality is. This operation searches recursively, including
         * for element names declared in substitution groups.
         *
         * @param elementName the element name in question
         * @return the cardinality of the element particle for elements of the given name within this
         * particle; return {@link StaticProperty#EMPTY} if the element name is not part of the permitted
         * content represented by this particle
         */
        public override int getElementParticleCardinality(int elementName, Schema schema)
        {
            // Head and substitution group members report the same cardinality, since any of them
            // fills this one position.
            if (elementName == getTargetFingerprint())
            {
                return computeParticleCardinality(getMinOccurs(), getMaxOccurs());
            }
            var decl = (ElementDecl)getTarget();
            var members = ((PreparedSchema)schema).getSubstitutionGroupMembers(decl);
            foreach (ElementDecl d in members) {
                if (d.getFingerprint() == elementName) {
                    return computeParticleCardinality(getMinOccurs(), getMaxOccurs());
                }
            }
            // EMPTY means the name is not allowed by this particle at all.
            return StaticProperty.EMPTY;
        }


        /**
     * Ask whether this particle permits any element at all, that is, whether it is equivalent to {@code <xsd:any/>}
     *
     * @return true if this particle can match any element
     */
        public override bool containsElementWildcard()
        {
            return false;
        }


        /**
     * For each element seen while traversing the model group, add to a results
     * set each distinct element name if it does not already appear there.
     * <p>Note that when this method encounters a wildcard, it does not
     * attempt to find or add the element names in that wildcard.
     *
     * @param result The result set to which element names that are not
     *               already present there should be added.
     * @param ignoreWildcards true if element wildcards should be ignored (when
     *               allElements() is called to support xs:sequence); false if wildcards should be
     *               recorded as such (when the method is called to search for conflicts)
     */
        public override void gatherAllPermittedElements(Schema schema, IntHashSet result,
                                                        bool ignoreWildcards)
        {
            var decl = (ElementDecl)getTarget();
            // The head name and every substitution group member are added; the set ignores
            // duplicates.
            result.add(decl.getFingerprint());
            var members = ((PreparedSchema)schema).getSubstitutionGroupMembers(decl);
            foreach (ElementDecl memberDecl in members) {
                result.add(memberDecl.getFingerprint());
            }
        }

        public override String ToString()
        {
            return "ElementParticle " + getName();
        }

        public override void serializeParticle(SchemaModelSerializer serializer)
        {
            serializer.startElement("elementParticle");
            serializer.emitAttribute("minOccurs", "" + getMinOccurs());
            // A negative maxOccurs stands for unbounded.
            serializer.emitAttribute("maxOccurs", getMaxOccurs() >= 0 ? "" + getMaxOccurs() : "unbounded");
            serializer.emitAttribute("ref", serializer.getId(getTarget(), false));
            serializer.endElement();
        }

    }
}
