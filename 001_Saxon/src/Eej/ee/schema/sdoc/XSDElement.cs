using Saxon.Eej.config;
using Saxon.Ejava.util;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema.sdoc
{
    /// <summary>
    /// Handles xs:element: a top-level element declaration, or a local one (a declaration or a
    /// reference) which also yields an element particle for the enclosing content model.
    /// </summary>
    public class XSDElement : SchemaElement
    {
        private ElementDecl elementDecl;
        private ElementParticle elementParticle;
        /// <summary>
        /// Set in prepareAttributes and read later in validate.
        /// </summary>
        private bool isReference;
        private bool typeSpecified;

        public XSDElement() { }

        protected internal override void prepareAttributes()
        {
            AttributeMap atts = attributes();
            EnterpriseConfiguration config = (EnterpriseConfiguration)getConfiguration();
            XSDSchemaElement schemaElement = getXSDSchemaElement();
            if (isTopLevel())
            {
                string[] topAtts = { "abstract", "block", "default", "final", "fixed", "id", "name", "nillable", "substitutionGroup", "type" };
                allowAttributes(atts, topAtts);
                requireAttribute(atts, "name");
            }
            else
            {
                string[] localAtts = { "block", "default", "fixed", "form", "id", "maxOccurs", "minOccurs", "name", "nillable", "ref", "targetNamespace", "type" };
                allowAttributes(atts, localAtts);
                // Every local xs:element gets a particle, whether it declares an element or refers
                // to one.
                elementParticle = new ElementParticle(config, this);
                string min = atts.getValue(NamespaceUri.NULL, "minOccurs");
                string max = atts.getValue(NamespaceUri.NULL, "maxOccurs");
                // An absent minOccurs or maxOccurs counts as 1.
                int minOccurs = min == null ? 1 : processMinOccurs(min);
                int maxOccurs = max == null ? 1 : processMaxOccurs(max);
                // A maxOccurs of -1 is never compared, so it is accepted with any minOccurs.
                if (maxOccurs != -1 && minOccurs > maxOccurs)
                {
                    error("minOccurs must not exceed maxOccurs");
                    // After reporting, maxOccurs is raised so the particle stays consistent and
                    // compilation can go on: minOccurs 3 with maxOccurs 2 becomes 3 and 3.
                    maxOccurs = minOccurs;
                }
                // A negative minOccurs is stored as 1.
                elementParticle.setMinOccurs(minOccurs < 0 ? 1 : minOccurs);
                elementParticle.setMaxOccurs(maxOccurs);
            }
            processId();

            string refAtt = atts.getValue(NamespaceUri.NULL, "ref");
            string nameAtt = atts.getValue(NamespaceUri.NULL, "name");
            isReference = refAtt != null;
            if (isReference)
            {
                // Each attribute that may not appear with ref is reported on its own.
                foreach (string other in new[] { "name", "type", "nillable", "default", "fixed", "form", "block", "targetNamespace" })
                {
                    if (atts.getValue(NamespaceUri.NULL, other) != null)
                    {
                        mutuallyExclusiveAttributes(other, "ref");
                    }
                }
                try
                {
                    // A reference builds only the particle; elementDecl stays null, which
                    // postValidate relies on.
                    elementParticle.setTargetComponentName(getComponentName(refAtt, USE_DEFAULT_NS));
                }
                catch (SchemaException e)
                {
                    error(e.Message);
                    // A placeholder name lets compilation continue so later errors are still
                    // reported.
                    elementParticle.setTargetComponentName(StandardNames.SQ_XS_INVALID_NAME);
                }
                // The remaining attributes belong to a declaration and do not apply to a
                // reference.
                return;
            }
            if (nameAtt == null)
            {
                if (!isTopLevel())
                {
                    error("A local element declaration must have either a name or a ref attribute");
                }
                // The hash code gives each unnamed element a distinct name so processing can
                // continue; a top-level one was already reported by requireAttribute.
                nameAtt = "unnamed-element-" + GetHashCode();
            }

            elementDecl = new ElementDecl(config, isTopLevel(), this);
            string tns = atts.getValue(NamespaceUri.NULL, "targetNamespace");
            string form = atts.getValue(NamespaceUri.NULL, "form");
            if (tns != null)
            {
                // A local targetNamespace may not appear together with form.
                checkMutuallyExclusiveAttributes("targetNamespace", "form");
                if (schemaElement.getSchemaCompiler().getLanguageVersion() == 10)
                {
                    error("The targetNamespace cannot be defined locally unless XSD 1.1 is enabled");
                }
            }
            if (form != null && !form.Equals("qualified") && !form.Equals("unqualified"))
            {
                invalidAttributeValue("form", form, "Must be 'qualified' or 'unqualified'");
                // After reporting the bad value, the element is treated as qualified.
                form = "qualified";
            }
            // Top-level names and names with an explicit targetNamespace are always qualified;
            // otherwise form decides, falling back to the schema's elementFormDefault. A local
            // element with no form under elementFormDefault="unqualified" is in no namespace.
            bool qualified = isTopLevel() || tns != null || "qualified".Equals(form ?? schemaElement.getElementFormDefault());
            StructuredQName name;
            try
            {
                name = getComponentName(nameAtt, qualified ? REQUIRE_TARGET_NS : REQUIRE_NULL_NS);
            }
            catch (SchemaException e)
            {
                error(e.Message);
                name = StandardNames.SQ_XS_INVALID_NAME;
            }
            elementDecl.setElementName(name);
            // Null at top level, where there is no particle.
            if (elementParticle != null)
            {
                elementParticle.setReference(elementDecl);
            }

            string typeAtt = atts.getValue(NamespaceUri.NULL, "type");
            // Stays -1 unless the type name resolves; the built-in lookup below then ignores it.
            int typeFP = -1;
            if (typeAtt != null)
            {
                // Set even if the name fails to resolve, so validate still reports a type
                // attribute combined with an inline type.
                typeSpecified = true;
                try
                {
                    typeFP = getFingerprint(typeAtt, USE_DEFAULT_NS);
                    checkPermittedType(typeFP, typeAtt, "an element type");
                    elementDecl.setTypeReference(new TypeReference(typeFP, config, this));
                }
                catch (SchemaException e)
                {
                    error(e.Message);
                }
            }

            string subst = atts.getValue(NamespaceUri.NULL, "substitutionGroup");
            if (subst != null)
            {
                StringTokenizer st = new StringTokenizer(subst, " \t\n\r", false);
                // XSD 1.1 allows several heads separated by whitespace; XSD 1.0 allows one.
                if (st.countTokens() > 1 && schemaElement.getSchemaCompiler().getLanguageVersion() == 10)
                {
                    error("In XSD 1.0, substitutionGroup must name a single element");
                }
                while (st.hasMoreTokens())
                {
                    try
                    {
                        elementDecl.addSubstitutionGroupHead(getComponentName(st.nextToken(), USE_DEFAULT_NS));
                    }
                    catch (SchemaException e)
                    {
                        // A bad name is reported and skipped; the other heads are still added.
                        error(e.Message);
                    }
                }
            }

            string att = atts.getValue(NamespaceUri.NULL, "nillable");
            if (att != null)
            {
                elementDecl.setNillable(parseBooleanAttribute("nillable", att));
            }
            att = atts.getValue(NamespaceUri.NULL, "abstract");
            if (att != null)
            {
                elementDecl.setAbstract(parseBooleanAttribute("abstract", att));
            }
            att = atts.getValue(NamespaceUri.NULL, "block");
            // An absent block takes the schema's blockDefault.
            elementDecl.setBlock(att == null ? schemaElement.getBlockDefault()
                : parseFinalOrBlock("block", att, TypeDerivationType.EXTENSION | TypeDerivationType.RESTRICTION | TypeDerivationType.SUBSTITUTION));
            att = atts.getValue(NamespaceUri.NULL, "final");
            // Only extension and restriction from finalDefault apply to an element; any other bits
            // it holds are masked off.
            elementDecl.setFinalProhibitions(att == null ? schemaElement.getFinalDefault() & (TypeDerivationType.EXTENSION | TypeDerivationType.RESTRICTION)
                : parseFinalOrBlock("final", att, TypeDerivationType.EXTENSION | TypeDerivationType.RESTRICTION));

            string defaultAtt = atts.getValue(NamespaceUri.NULL, "default");
            string fixedAtt = atts.getValue(NamespaceUri.NULL, "fixed");
            if (defaultAtt != null && fixedAtt != null)
            {
                mutuallyExclusiveAttributes("default", "fixed");
            }
            if (defaultAtt != null || fixedAtt != null)
            {
                // If both were given, the error is reported above and fixed is the one kept.
                elementDecl.setValueConstraint(fixedAtt != null
                    ? new ValueConstraint(ValueConstraint.Variety.FIXED, StringView.tidy(fixedAtt))
                    : new ValueConstraint(ValueConstraint.Variety.DEFAULT, StringView.tidy(defaultAtt)));
                // A built-in type that is not namespace-sensitive needs no namespace context for its value.
                SchemaType builtIn = typeSpecified && typeFP >= 0 && typeFP < 1024 ? BuiltInType.getSchemaType(typeFP) : null;
                // Any other type, including a user-defined or unresolved one, keeps the namespace
                // context in case the value holds prefixes.
                if (!(builtIn is SimpleType st && !st.isNamespaceSensitive()))
                {
                    elementDecl.setNamespaceResolver(makeNamespaceContext());
                }
            }
        }

        public override void validate(SchemaCompiler compiler)
        {
            // The tables at the end encode the allowed order of children.
            checkContentModel(stateTerms, stateTargets, false);
            foreach (NodeInfo child in children())
            {
                int fp = child.getFingerprint();
                // A reference may hold only an annotation; the first offending child is reported
                // and the loop stops, so the error appears once.
                if (isReference && fp != StandardNames.XS_ANNOTATION)
                {
                    error("An element with a ref attribute must have no content other than an annotation");
                    break;
                }
                // An inline simpleType or complexType cannot be combined with a type attribute.
                if (typeSpecified && (fp == StandardNames.XS_SIMPLE_TYPE || fp == StandardNames.XS_COMPLEX_TYPE))
                {
                    mutuallyExclusiveElementAndAttribute(child.getLocalPart(), "type");
                }
                if (fp == StandardNames.XS_ALTERNATIVE && compiler.getLanguageVersion() == 10)
                {
                    error("xs:alternative requires XSD 1.1 to be enabled");
                }
            }
            if (elementDecl != null && !isTopLevel())
            {
                if (getAttributeValue(NamespaceUri.NULL, "targetNamespace") is string tns
                    && !NamespaceUri.of(tns).Equals(getXSDSchemaElement().getTargetNamespace()))
                {
                    // Only a local targetNamespace that differs from the schema's needs these
                    // checks.
                    checkLocalTargetNamespace("element");
                }
                // The nearest enclosing complex type or named group is recorded, and the search
                // stops at the first one found.
                for (NodeInfo anc = (NodeInfo)getParent(); anc != null; anc = (NodeInfo)anc.getParent())
                {
                    if (anc is XSDComplexType ct)
                    {
                        elementDecl.setContainingComplexType(ct.getComplexType());
                        break;
                    }
                    if (anc is XSDGroup g)
                    {
                        elementDecl.setContainingModelGroup(g.getGroupDeclaration());
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Every child is optional, so every state is final.
        /// </summary>
        protected internal override bool isFinalState(int state) => true;

        public override void postValidate(SchemaCompiler compiler)
        {
            // References have no declaration to attach children to.
            if (elementDecl == null)
            {
                return;
            }
            EnterpriseConfiguration config = (EnterpriseConfiguration)getConfiguration();
            foreach (NodeInfo child in children())
            {
                switch (child.getFingerprint())
                {
                    case StandardNames.XS_SIMPLE_TYPE:
                    case StandardNames.XS_COMPLEX_TYPE:
                        UserDefinedType type = child is XSDSimpleType xst ? xst.getSimpleTypeDefinition() : ((XSDComplexType)child).getComplexType();
                        TypeReference typeRef = new TypeReference(type.getFingerprint(), config, this);
                        // The inline type is set as the target directly, since an anonymous type
                        // cannot be found by name.
                        typeRef.setTarget(type);
                        elementDecl.setTypeReference(typeRef);
                        type.setContainingDeclaration(elementDecl.getComponentName(), true);
                        (type as UserSimpleType)?.setContextComponent(elementDecl);
                        break;
                    case StandardNames.XS_ALTERNATIVE:
                        elementDecl.addTypeAlternative(((XSDAlternative)child).getTypeAlternative());
                        break;
                    case StandardNames.XS_KEY:
                    case StandardNames.XS_KEYREF:
                    case StandardNames.XS_UNIQUE:
                        elementDecl.addIdentityConstraint(((XSDIdentityConstraint)child).getIdentityConstraint());
                        break;
                }
            }
        }

        /// <summary>The element declaration, or null for a reference to a global declaration.</summary>
        public ElementDecl getElementDeclaration() => elementDecl;

        /// <summary>The particle of a local element (declaration or reference); null at top level.</summary>
        public ElementParticle getElementParticle() => elementParticle;

        // Content model: (annotation?, (simpleType | complexType)?, alternative*, (unique | key | keyref)*).
        // States: 0 start, 1 after annotation, 2 after the type, 3 after an alternative, 4 after an identity constraint.
        private static readonly int[] constraintTerms = { StandardNames.XS_UNIQUE, StandardNames.XS_KEY, StandardNames.XS_KEYREF };
        private static readonly int[] constraintTargets = { 4, 4, 4 };
        private static readonly int[] alternativeTerms = [StandardNames.XS_ALTERNATIVE, .. constraintTerms];
        private static readonly int[] alternativeTargets = [3, .. constraintTargets];
        private static readonly int[] typeTerms = [StandardNames.XS_SIMPLE_TYPE, StandardNames.XS_COMPLEX_TYPE, .. alternativeTerms];
        private static readonly int[] typeTargets = [2, 2, .. alternativeTargets];
        private static readonly int[] startTerms = [StandardNames.XS_ANNOTATION, .. typeTerms];
        private static readonly int[] startTargets = [1, .. typeTargets];
        /// <summary>
        /// The row index is the state from the comment above. States 2 and 3 share a row because
        /// after a type or an alternative the same children may follow. annotation, complexType,
        /// key moves through states 1, 2 and 4.
        /// </summary>
        private static readonly int[][] stateTerms = { startTerms, typeTerms, alternativeTerms, alternativeTerms, constraintTerms };
        private static readonly int[][] stateTargets = { startTargets, typeTargets, alternativeTargets, alternativeTargets, constraintTargets };
    }
}
