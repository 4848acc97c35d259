/*
 * Models a named XSD attribute group. It holds the attribute uses declared directly in the group,
 * references to other groups and an optional local wildcard. Flattened views of this content are
 * built by walking the references recursively, with a stack that cuts cycles. Schema compilation
 * calls fixup first, which resolves every use and reference, and then validate. validate checks
 * the flattened uses for duplicate names and extra ID attributes, checks any redefinition against
 * the group it redefines, and fills the counter map and declared-attribute cache. The flattened
 * views are recomputed on each call and need every reference resolved first. Serialization and the
 * accessor function from getComponentAsFunction both read this same flattened content.
 */
using System;
using System.Collections.Generic;
using Saxon.Eej.config;
using Saxon.Hej;
using Saxon.Hej.expr.sort;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.z;
using Saxon.Impl.Helpers;
namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// XSD 1.1 attribute group declaration (<xs:attributeGroup>).
    /// </summary>
	public sealed class AttributeGroupDecl : SchemaStructure
    , UserSchemaComponent, SerializableSchemaComponent
	{

        /// <summary>
        /// Fixed value returned for the "class" key of the accessor function built in
        /// getComponentAsFunction.
        /// </summary>
        private static readonly StringValue SV_ATTRIBUTE_GROUP_DEFINITION =
            new StringValue(Latin1.of("Attribute Group Definition"));

        

        /// <summary>
        /// Attribute uses declared directly in this group. addAttributeUse drops null arguments, so
        /// this list never holds null.
        /// </summary>
        private readonly IList<AttributeUse> attributes;
        /// <summary>
        /// References to other groups, in the order they were added. Each reference resolves its
        /// own target later.
        /// </summary>
        private readonly IList<AttributeGroupReference> references;
        /// <summary>
        /// Wildcard declared on this group itself, or null. The effective wildcard, which includes
        /// referenced groups, is computed on demand by getAttributeWildcard.
        /// </summary>
        private AttributeWildcard anyAttribute;
        private StructuredQName attributeGroupName;
        /// <summary>
        /// Map from attribute fingerprint to attribute use. getDeclaredAttributes builds it on
        /// first use and never rebuilds it afterwards.
        /// </summary>
        private IntHashMap<AttributeUse> declaredAttributes;
        /// <summary>
        /// Maps the fingerprint of each flattened attribute use to its position in the gathered
        /// list. It stays null until buildCounterMap runs, from validate or elaborate.
        /// </summary>
        private IntToIntMap counterMap;

        /// <summary>
        /// Group that this one redefines, if any. When it is set, validate checks that this group
        /// is a valid restriction of it.
        /// </summary>
        private AttributeGroupDecl redefinedAttributeGroup;


        /// <summary>
        /// Both lists start empty. The name is set later through setAttributeGroupName and must be
        /// set before the name accessors are used, because they dereference it without a null
        /// check.
        /// </summary>
        public AttributeGroupDecl(EnterpriseConfiguration config) {
            setConfiguration(config);
            attributes = new List<AttributeUse>(10);
            references = new List<AttributeGroupReference>(10);
        }







        ////<summary>Get the name of the group.</summary>
        public StructuredQName getAttributeGroupName() {
            return attributeGroupName;
        }

        public string getName() {
            return attributeGroupName.getLocalPart();
        }

        public NamespaceUri getTargetNamespace() {
            return attributeGroupName.getNamespaceUri();
        }


        /// <summary>
        /// Add an attribute use to this attribute group
        /// </summary>
        /// <param name="use">The fully-constructed attribute use</param>
        public void addAttributeUse(AttributeUse use) {
            // A null use is ignored, so callers can pass the result of a failed construction
            // without checking it.
            if (use == null) {
                return;
            }
            attributes.Add(use);
        }

        /// <summary>
        /// Add a reference to an attribute group to this attribute group
        /// </summary>
        /// <param name="attrGroup">The fully-constructed attribute group reference</param>
        public void addAttributeGroupReference(AttributeGroupReference attrGroup) {
            if (attrGroup == null) {
                return;
            }
            references.Add(attrGroup);
        }


        ////<summary>
        /// Record the fact that an attribute group redefines another group
        ////</summary>
        public void setRedefinedAttributeGroupDecl(AttributeGroupDecl other) {
            redefinedAttributeGroup = other;
        }


        public IList<AttributeUse> getLocalAttributes() {
            return attributes;
        }

        public IList<AttributeGroupReference> getLocalAttributeGroupReferences() {
            return references;
        }

        /// <summary>
        /// Depth-first cycle check that runs for XSD 1.0 only. The stack holds the components on
        /// the current path, and finding this group already on it means the group reaches itself
        /// through its references. Each push is matched by a pop, so after a normal return the
        /// stack is as it was on entry.
        /// </summary>
        public override void lookForCycles(Stack<SchemaComponent> references, SchemaCompiler compiler) {
            if (compiler.getLanguageVersion() == Configuration.XSD11) {
                return;
            }
            if (references.Contains(this)) {
                throw new SchemaException("The definition of attribute group " + Err.wrap(getAttributeGroupName().getDisplayName()) + " is circular", this);
            } else {
                references.Push(this);
                foreach (AttributeGroupReference reference in getLocalAttributeGroupReferences()) {
                    reference.lookForCycles(references, compiler);
                }
                references.Pop();
            }
        }

        /// <summary>
        /// Only the wildcard declared on this group, without those of referenced groups.
        /// </summary>
        public AttributeWildcard getLocalAttributeWildcard() {
            return anyAttribute;
        }

        /// <summary>
        /// Effective wildcard: the intersection of the local wildcard with those of all referenced
        /// groups, or null if none of them has one. For example, a local wildcard allowing
        /// namespaces A and B, combined with a referenced one allowing B and C, gives a wildcard
        /// allowing only B.
        /// </summary>
        public AttributeWildcard getAttributeWildcard() {
            return getAttributeWildcard(new Stack<AttributeGroupDecl>());
        }

        internal AttributeWildcard getAttributeWildcard(Stack<AttributeGroupDecl> stack) {
            Wildcard combined = getLocalAttributeWildcard() == null ? null : getLocalAttributeWildcard().getWildcard();
            // A group already on the stack returns null, so that branch adds nothing to the
            // intersection held by the caller.
            if (stack.Contains(this)) { // guard against illegal forward reference cycles
                return null;
            }
            // The push is undone by the pop after the loop, so sibling references are each checked
            // against the same path.
            stack.Push(this);
            foreach (AttributeGroupReference ref2 in getLocalAttributeGroupReferences()) {
                Wildcard w2 = ref2.getAttributeWildcard(stack)?.getWildcard();
                if (w2 != null) {
                    if (combined == null) {
                        combined = w2;
                    } else {
                        combined = Wildcard.makeIntersection(combined, w2, getConfiguration().getNamePool());
                    }
                }
            }
            stack.Pop();
            if (combined != null) {
                return new AttributeWildcard(combined);
            } else {
                return null;
            }
        }

        /// <summary>
        /// Returns a fresh list containing this group's own uses, followed by those of each
        /// referenced group expanded depth first, with duplicates kept. Each reference must already
        /// be resolved, because getTarget throws otherwise.
        /// </summary>
        public IList<AttributeUse> getAttributeUses() {
            IList<AttributeUse> list = new List<AttributeUse>(20);
            gatherAttributeUses(list);
            return list;
        }

        /// <summary>
        /// Recursively gather all attribute uses in this attribute group and the groups it references
        /// </summary>
        /// <param name="list">The list to which the attribute use definitions are to be added</param>
        /// <remarks>It's not an error for attributes to be duplicates of each other, though this is
        /// quite unusual</remarks>
        private void gatherAttributeUses(IList<AttributeUse> list) {
            gatherAttributeUses(list, new Stack<AttributeGroupDecl>());
        }

        /// <summary>
        /// The stack holds the groups on the current expansion path. This group is pushed before
        /// each referenced group is tested, so a reference back to any group on the path, including
        /// this one, is skipped rather than expanded again.
        /// </summary>
        private void gatherAttributeUses(IList<AttributeUse> list, Stack<AttributeGroupDecl> stack) {
            ListUtils.AddAll(list, attributes);
            foreach (AttributeGroupReference reference in references) {
                AttributeGroupDecl group = (AttributeGroupDecl)reference.getTarget();
                stack.Push(this);
                if (!stack.Contains(group)) { // guard against illegal forward reference cycles
                    group.gatherAttributeUses(list, stack);
                }
                stack.Pop();
            }
        }

        public IntToIntMap getCounterMap() {
            return counterMap;
        }

        public string getDisplayName() {
            return attributeGroupName.getDisplayName();
        }

        public void setAnyAttribute(AttributeWildcard wildcard) {
            anyAttribute = wildcard;
        }


        /// <summary>
        /// Resolves each attribute use to its AttributeDecl and each reference to its group, then
        /// fixes those up in turn. A failure marks this group INVALID, but the loops carry on so
        /// that every unresolved name is reported. Setting VALIDATING first means that a recursive
        /// call arriving while this group is still being fixed up skips the block and reports
        /// success.
        /// </summary>
        public override bool fixup(SchemaCompiler compiler) {
            if (getFixupStatus() == SchemaValidationStatus.UNVALIDATED) {
                setFixupStatus(SchemaValidationStatus.VALIDATING);
                foreach (AttributeUse use in attributes) {
                    AttributeDecl decl = (AttributeDecl)PreparedSchema.validateReference(use, compiler, false);
                    if (decl == null) {
                        setFixupStatus(SchemaValidationStatus.INVALID);
                    } else if (!decl.fixup(compiler)) {
                        setFixupStatus(SchemaValidationStatus.INVALID);
                    }
                }
                foreach (AttributeGroupReference reference in references) {
                    AttributeGroupDecl atg = (AttributeGroupDecl)PreparedSchema.validateReference(reference, compiler, false);
                    if (atg == null) {
                        reference.setFixupStatus(SchemaValidationStatus.INVALID);
                        setFixupStatus(SchemaValidationStatus.INVALID);
                    } else if (!atg.fixup(compiler)) {
                        setFixupStatus(SchemaValidationStatus.INVALID);
                    }
                }
                if (getFixupStatus() == SchemaValidationStatus.INVALID) {
                    return false;
                }
                // Runs only when every use and reference resolved. A circular definition is
                // reported by SchemaException thrown from this call, not by a false return.
                lookForCycles(new Stack<SchemaComponent>(), compiler);
            }
            // Also catches a group that an earlier call already marked INVALID.
            if (getFixupStatus() == SchemaValidationStatus.INVALID) {
                return false;
            }
            setFixupStatus(SchemaValidationStatus.VALIDATED);
            return true;
        }



        //<summary>Check internal validity</summary>
        //<param name="compiler">The SchemaCompiler object, allowing reporting of all errors found</param>
        //<returns>true if no errors were reported</returns>
        public override bool validate(SchemaCompiler compiler) {
            // Runs fixup first if it has not run yet. The validation status then acts as a
            // re-entry guard: finding VALIDATING means validation has come back to this group
            // through its own references, which is reported as circular.
            bool result = true;

            if (getFixupStatus() == SchemaValidationStatus.UNVALIDATED) {
                result = fixup(compiler);
            }

            if (getFixupStatus() == SchemaValidationStatus.INVALID) {
                setValidationStatus(SchemaValidationStatus.INVALID);
                return false;
            }

            switch (getValidationStatus()) {
                case SchemaValidationStatus.VALIDATING:
                    compiler.error("The definition of attribute group " + Err.wrap(getAttributeGroupName().getDisplayName()) + " is circular",
                        this);
                    return false;
                case SchemaValidationStatus.VALIDATED:
                // Groups that have already been processed return true without repeating any
                // checks, including groups whose status is INVALID.
                case SchemaValidationStatus.INVALID:
                    return true;
                default:
                    setValidationStatus(SchemaValidationStatus.VALIDATING);
                    foreach (AttributeUse attributeUse in attributes) {
                        result &= attributeUse.validate(compiler);
                    }

                    foreach (AttributeGroupReference reference in references) {
                        result &= reference.validate(compiler);
                    }

                    // Errors in individual uses or references stop validation here, before the
                    // flattened checks that would dereference their targets.
                    if (!result) {
                        setValidationStatus(SchemaValidationStatus.INVALID);
                        return false;
                    }
                    // The combined wildcard is validated, so wildcards from referenced groups are
                    // checked here too.
                    AttributeWildcard wc = getAttributeWildcard();
                    if (wc != null) {
                        result = wc.validate(compiler);
                    }
                    if (result) {
                        string firstId = null;
                        IList<AttributeUse> list = new List<AttributeUse>();
                        // The checks below work on the flattened list, so a duplicate name or an
                        // extra ID attribute can come from any referenced group.
                        gatherAttributeUses(list);

                        ISet<StructuredQName> foundNames = new HashSet<StructuredQName>(list.Count * 2);
                        TypeHierarchy th = compiler.getConfiguration().getTypeHierarchy();
                        foreach (AttributeUse attributeUse in list) {
                            result &= attributeUse.validate(compiler);
                            if (result) {
                                SimpleType type = ((AttributeDecl)attributeUse.getTarget()).getSimpleType();
                                // An atomic type derived from xs:ID, other than xs:anySimpleType,
                                // counts as an ID attribute, and a second one is an error only
                                // under XSD 1.0. With ID attributes a, b and c, errors are
                                // reported for the pairs (a, b) and (b, c).
                                if (type.isAtomicType() && type.getFingerprint() != StandardNames.XS_ANY_SIMPLE_TYPE && th.isSubType((AtomicType)type, BuiltInAtomicType.ID)) {
                                    if (firstId != null && compiler.getLanguageVersion() == Configuration.XSD10) {
                                        compiler.error("Attribute group contains more than one ID attribute (" + firstId + ", " + attributeUse.getDisplayName() + ")", this);
                                        result = false;
                                    }
                                    // overwrite the firstId with the most recent one, so that if there are four IDs (a bad error), two errors will be reported
                                    firstId = attributeUse.getDisplayName();
                                }
                                StructuredQName name = attributeUse.getTargetComponentName();
                                // Duplicates are detected by the name of the target attribute, so
                                // the same attribute reached through two referenced groups is
                                // reported here.
                                if (foundNames.Contains(name)) {
                                    compiler.error("Attribute " + Err.wrap(name.getDisplayName(), Err.ATTRIBUTE) + " appears more than once in attribute group", this);
                                    result = false;
                                }
                                foundNames.Add(name);
                            }
                        }
                        // Runs whenever the wildcard check passed, even if a duplicate-name or ID
                        // error was reported just above.
                        buildCounterMap();
                    }

                    if (redefinedAttributeGroup != null) {
                        // The redefinition check reports its own errors and combines its outcome
                        // into result.
                        result &= isValidRestriction(redefinedAttributeGroup, compiler);
                    }

                    // Called only for its side effect of filling the declaredAttributes cache from
                    // the validated uses.
                    getDeclaredAttributes();

                    // The status becomes VALIDATED even when result is false, so the return value
                    // alone carries the failure to the caller.
                    setValidationStatus(SchemaValidationStatus.VALIDATED);
                    return result;
            }
        }

        /// <summary>
        /// Numbers the flattened attribute uses 0, 1, 2 and so on in gathered order, keyed by the
        /// fingerprint of each declaration. Fewer than 8 uses get an array-backed map and larger
        /// groups get a hash map, both sized two above the count. For uses x, y and z the map is
        /// fp(x)→0, fp(y)→1, fp(z)→2.
        /// </summary>
        public void buildCounterMap() {
            IList<AttributeUse> list = new List<AttributeUse>();
            gatherAttributeUses(list);
            int size = list.Count;
            if (size < 8) {
                counterMap = new IntToIntArrayMap(size + 2);
            } else {
                counterMap = new IntToIntHashMap(size + 2);
            }
            int n = 0;
            foreach (AttributeUse use in list) {
                int fingerprint = use.getAttributeDeclaration().getFingerprint();
                counterMap.put(fingerprint, n++);
            }
        }

        /// <summary>
        /// Checks this group against a base group using the attribute-restriction rules. Every
        /// problem is reported through the compiler, and the method returns false if any was found.
        /// Non-prohibited uses are matched to base uses by name, required base attributes must be
        /// present here, and this group's effective wildcard must be a subset of the base's and no
        /// weaker in processContents.
        /// </summary>
        public bool isValidRestriction(AttributeGroupDecl @base, SchemaCompiler compiler) {
            bool ok = true;
            foreach (AttributeUse use in getAttributeUses()) {
                if (!use.isProhibited()) {
                    StructuredQName name = use.getTargetComponentName();
                    AttributeUse baseUse = @base.getAttributeUse(name);
                    // An attribute that is absent or prohibited in the base is allowed only if the
                    // base's effective wildcard admits its name.
                    if (baseUse == null || baseUse.isProhibited()) {
                        AttributeWildcard wildcard = @base.getAttributeWildcard();
                        if (wildcard == null) {
                            compiler.error("Invalid restriction: attribute " + Err.wrap(use.getDisplayName(), Err.ATTRIBUTE) + " is " +
                                (baseUse == null ? "not defined" : "prohibited") + " in the base type", this);
                            ok = false;
                        } else if (!wildcard.getWildcard().matches(use.getTargetComponentName(), false, compiler.getPreparedSchema(), null)) {
                            compiler.error("Invalid restriction: attribute " + Err.wrap(use.getDisplayName(), Err.ATTRIBUTE) + " is " +
                                (baseUse == null ? "not defined" : "prohibited") + " in the base type", this);
                            ok = false;
                        }
                    } else {
                        // Once matched, a use must stay required if the base is required, keep the
                        // base's inheritable setting, have a type validly derived from the base
                        // type, and respect any fixed value.
                        if (baseUse.isRequired()) {
                            if (!use.isRequired()) {
                                compiler.error("Invalid restriction: attribute " + Err.wrap(use.getDisplayName(), Err.ATTRIBUTE) + " is optional but the base attribute is required", this);
                                ok = false;
                            }
                        }
                        if (baseUse.isInheritable() != use.isInheritable()) {
                            if (use.isInheritable()) {
                                compiler.error("Invalid restriction: attribute " + Err.wrap(use.getDisplayName(), Err.ATTRIBUTE) + " is inheritable, but the corresponding attribute in the base type is not", this);
                            } else {
                                compiler.error("Invalid restriction: attribute " + Err.wrap(use.getDisplayName(), Err.ATTRIBUTE) + " is not inheritable, but the corresponding attribute in the base type is", this);
                            }
                            ok = false;
                        }
                        AttributeDecl localUse = (AttributeDecl)use.getTarget();
                        AttributeDecl baseUseDecl = (AttributeDecl)baseUse.getTarget();
                        string typeProblem = UserSimpleType.isTypeDerivationOK(localUse.getSimpleType(), baseUseDecl.getSimpleType(), 0);
                        if (typeProblem != null) {
                            compiler.error("Invalid restriction: attribute " + Err.wrap(use.getDisplayName(), Err.ATTRIBUTE) +
                                " is inconsistent with the base type. " + typeProblem, this);
                            ok = false;
                        }
                        // The fixed value on the base use takes precedence. The fixed value of the
                        // base declaration is used only when the use has none.
                        AtomicSequence baseValue = baseUse.getFixedValue();
                        if (baseValue == null) {
                            baseValue = baseUseDecl.getFixedValue();
                        }
                        if (baseValue != null) {
                            if (use.getUnderlyingDefaultValue() != null) {
                                compiler.error("Invalid restriction: attribute " + Err.wrap(use.getDisplayName(), Err.ATTRIBUTE) + " has a default value but the base attribute is fixed", this);
                                ok = false;
                            }
                            // A base fixed value requires this use to carry an equal fixed value,
                            // compared with SimpleTypeComparison rather than by string.
                            AtomicSequence localValue = use.getUnderlyingFixedValue();
                            if (localValue != null) {
                                if (!SimpleTypeComparison.getInstance().equal(localValue, baseValue)) {
                                    compiler.error("Invalid restriction: attribute " + Err.wrap(use.getDisplayName(), Err.ATTRIBUTE) + " has a fixed value different from that of the base attribute", this);
                                    ok = false;
                                }
                            } else {
                                compiler.error("Invalid restriction: attribute " + Err.wrap(use.getDisplayName(), Err.ATTRIBUTE) + " must have the same fixed value as the base attribute", this);
                                ok = false;
                            }
                        }
                    }
                }
            }
            // Each required base attribute is looked up by name here. A prohibited use in this
            // group still counts as present, because only its existence is tested.
            foreach (AttributeUse baseUse in @base.getAttributeUses()) {
                if (baseUse.isRequired()) {
                    if (getAttributeUse(baseUse.getTargetComponentName()) == null) {
                        compiler.error("Invalid restriction: base type has a required attribute " + Err.wrap(baseUse.getDisplayName(), Err.ATTRIBUTE), this);
                        ok = false;
                    }
                }
            }
            // Wildcard failures return at once, which ends the checks. Errors collected in ok
            // above have already been reported by that point.
            AttributeWildcard wc = getAttributeWildcard();
            if (wc != null) {
                AttributeWildcard baseWildcard = @base.getAttributeWildcard();
                if (baseWildcard == null) {
                    compiler.error("Invalid restriction: this type has an <xs:anyAttribute> but the base type does not", this);
                    return false;
                } else if (!wc.getWildcard().isSubset(baseWildcard.getWildcard(), compiler.getNamePool())) {
                    compiler.error("Invalid restriction: this type has an <anyAttribute> wildcard which allows attribute names that are not permitted by the <anyAttribute> on the base type", this);
                    return false;

                } else if (baseWildcard.getWildcard().compareStrength(wc.getWildcard()) > 0) {
                    compiler.error("Invalid <anyAttribute> restriction: this type has a weaker processContents than the base type", this);
                    return false;
                }
            }
            return ok;
        }


        /// <summary>
        /// True for the same object, or for two objects with equal names declared at the same
        /// location. &amp;&amp; binds tighter than ||, so the location test applies only to the
        /// name comparison.
        /// </summary>
        public bool isSameDeclaration(AttributeGroupDecl other) {
            return this == other || getAttributeGroupName().Equals(other.getAttributeGroupName()) && hasSameLocation(other);
        }

        public void setAttributeGroupName(StructuredQName name) {
            attributeGroupName = name;
        }

        /// <summary>
        /// Built from the flattened uses on first call. Later calls return the same map even if
        /// uses or references were added in between.
        /// </summary>
        public IntHashMap<AttributeUse> getDeclaredAttributes() {
            if (declaredAttributes == null) {
                IList<AttributeUse> types = getAttributeUses();
                IntHashMap<AttributeUse> map = new IntHashMap<AttributeUse>(10);
                foreach (AttributeUse decl in types) {
                    map.put(decl.getAttributeDeclaration().getFingerprint(), decl);
                }
                declaredAttributes = map;
            }
            return declaredAttributes;
        }

        /// <summary>
        /// Linear search over a freshly gathered flattened list. It returns the first use with a
        /// matching name, or null if there is none.
        /// </summary>
        public AttributeUse getAttributeUse(StructuredQName attributeName) {
            foreach (AttributeUse use in getAttributeUses()) {
                if (use.getTargetComponentName().Equals(attributeName)) {
                    return use;
                }
            }
            return null;
        }

        /// <summary>
        /// Writes an attributeGroup element. The id comes from the serializer, and targetNamespace
        /// is left out when the namespace is absent or empty.
        /// </summary>
        public void serialize(SchemaModelSerializer serializer)  {
            string id = serializer.getId(this, true);
            serializer.startElement("attributeGroup");
            serializer.emitAttribute("id", id);
            serializer.emitAttribute("name", getName());
            if (getTargetNamespace() != null && !getTargetNamespace().isEmpty()) {
                serializer.emitAttribute("targetNamespace", getTargetNamespace().ToString());
            }
            serializeContents(serializer);
            serializer.endElement();
        }

        /// <summary>
        /// Writes the flattened uses and the combined wildcard rather than the references, so the
        /// attributes of referenced groups appear inline in the output.
        /// </summary>
        public void serializeContents(SchemaModelSerializer serializer) {
            foreach (AttributeUse use in getAttributeUses()) {
                use.serialize(serializer);
            }
            if (getAttributeWildcard() != null) {
                getAttributeWildcard().serialize(serializer);
            }
        }

        /// <summary>
        /// Rebuilds the counter map from the current flattened uses, independent of whether
        /// validate already built it.
        /// </summary>
        public override void elaborate(SchemaCompiler compiler) {
            buildCounterMap();
        }

        /// <summary>
        /// Returns an accessor function that answers schema-component property names. Any
        /// unrecognised key yields the empty sequence.
        /// </summary>
        public override FunctionItem getComponentAsFunction() {
            AttributeGroupDecl thisDecl = this;
            return accessorFunction((arg) => {
                String key = arg.head().getStringValue();
                switch (key) {
                    case "class":
                        return SV_ATTRIBUTE_GROUP_DEFINITION;
                    case "implementation":
                        return new ObjectValue<AttributeGroupDecl>(thisDecl);
                    case "name":
                        return new StringValue(getName(), BuiltInAtomicType.NCNAME);
                    case "target namespace":
                        return new AnyURIValue(getTargetNamespace().toUnicodeString());
                    // The list is the flattened one, so the result includes uses contributed by
                    // referenced groups.
                    case "attribute uses":
                        var uses = new List<Item>();
                        foreach (AttributeUse attributeUse in getAttributeUses()) {
                            uses.Add(attributeUse.getComponentAsFunction());
                        }
                        return SequenceExtent.makeSequenceExtent(uses);
                    // Only the local wildcard is reported here, unlike the combined wildcard used
                    // by serialization. Without a local wildcard, the break falls through to the
                    // empty sequence.
                    case "attribute wildcard":
                        if (getLocalAttributeWildcard() == null) {
                            break;
                        } else {
                            return getLocalAttributeWildcard().getComponentAsFunction();
                        }
                    default:
                        return EmptySequence.INSTANCE;
                }
                return EmptySequence.INSTANCE;
            });
        }
    }
}
