/*
 * Abstract base for schema model groups that holds an ordered list of particles and walks it for
 * each compile-time task: adding and flattening particles, marking particles vulnerable when
 * content can repeat, detecting circular references, validating nested groups, and checking the
 * Element Declarations Consistent constraint. Most walks recurse through ModelGroupParticle, which
 * resolves its reference and calls the same method on the referenced group, so nested groups are
 * covered too. The flattened view is built lazily and cached in simplifiedContentModel, so the
 * particle list should be complete before anything asks for it. Validation first validates
 * particles and nested groups, then runs checkElements with one fingerprint map shared by all
 * nesting levels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.z;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.schema;

public abstract class ModelGroup : SchemaStructure, UserSchemaComponent, Term
{
    /// <summary>
    /// Value returned for the "class" key by the accessor function built in getComponentAsFunction;
    /// ModelGroupDefinition reports its own value instead.
    /// </summary>
    public static readonly StringValue SV_MODEL_GROUP = new StringValue(Latin1.of("Model Group"));

    /// <summary>
    /// Particles in declaration order, as added; a nested group appears here as one
    /// ModelGroupParticle entry, not flattened.
    /// </summary>
    protected internal IList<Particle> contentModel;
    /// <summary>
    /// Flattened copy of contentModel; null until getSimplifiedContentModel first runs, and not
    /// rebuilt after that.
    /// </summary>
    protected internal IList<Particle> simplifiedContentModel;

    public ModelGroup()
    {
        // Starts empty; setContentModel can replace the list by reference, and later addParticle
        // calls then add to the supplied list.
        contentModel = new List<Particle>(20);
    }

    /// <summary>
    /// Used as the element name when serialize writes this group.
    /// </summary>
    public abstract String getCompositorName();

    /// <summary>
    /// Whether the group can match no content at all; used by markVulnerableSubParticles and by
    /// ModelGroupParticle.isEmptiable.
    /// </summary>
    public abstract bool isEmptiable();

    /**
     * Add a particle to this model group
     *
     * @param particle the particle
     */

    public virtual void addParticle(Particle particle)
    {
        // A particle with minOccurs and maxOccurs both zero can never match anything, so it is not
        // stored; null is ignored as well.
        if (particle != null && (particle.getMinOccurs() != 0 || particle.getMaxOccurs() != 0))
        {
            contentModel.Add(particle);
        }
    }

    /**
     * Set the list of particles making up the content model
     *
     * @param particles the list of particles
     */

    public void setContentModel(IList<Particle> particles)
    {
        // If getSimplifiedContentModel has already run, its cached result still reflects the
        // previous particles.
        contentModel = particles;
    }

    /**
     * Check whether this group is pointless, that is, whether its simplified content model is empty
     *
     * @return true if the group is pointless within its container
     */

    public virtual bool isPointless(ModelGroup container)
    {
        // An empty flattened model means the group contributes nothing; the container argument is
        // not used here, but overrides may take it into account.
        return getSimplifiedContentModel().Count == 0;
    }

    /**
     * Get the particles making up the content model
     *
     * @return the particles of the content model
     */

    public IList<Particle> getParticles()
    {
        // Returns the live list, so a caller that modifies it changes this group.
        return contentModel;
    }

    /**
     * Get the content model size
     *
     * @return the number of particles in the content model
     */

    public int getContentModelSize()
    {
        return contentModel.Count;
    }

    /**
     * Determine whether the content model is empty
     *
     * @return true if the content model is empty
     */
    public bool isEmpty()
    {
        // Tests the unflattened list, so a group holding only a pointless nested group is not
        // empty here, although isPointless may return true.
        return getParticles().Count == 0;
    }

    /**
     * Determine whether the group contains an "xs:all" group (perhaps itself an xs:all group)
     *
     * @param simplified true if checking the simplified content model (where all groups are
     *                   flattened)
     * @return true if the group contais an xs:all group at any depth include nested groups
     */

    public virtual bool containsAll(bool simplified)
    {
        // Only nested groups are examined, so in this base version a true result can only come
        // from an override in some nested group.
        foreach (Particle p in (simplified ? getSimplifiedContentModel() : contentModel))
        {
            if (p is ModelGroupParticle && ((ModelGroupParticle)p).getGroup().containsAll(simplified))
            {
                return true;
            }
        }

        return false;
    }


    /**
     * Get a simplified version of the content model in which nested
     * groups are flattened wherever possible.
     *
     * @return the simplified model
     */

    public virtual IList<Particle> getSimplifiedContentModel()
    {
        // Built once on first request; the recursive calls on nested groups build and cache their
        // own flattened lists first.
        if (simplifiedContentModel == null)
        {
            simplifiedContentModel = new List<Particle>(contentModel.Count);
            foreach (Particle p in contentModel)
            {
                if (p is ModelGroupParticle)
                {
                    ModelGroup g = ((ModelGroupParticle)p).getGroup();
                    // A reference occurring exactly once to a pointless group is replaced by that
                    // group's flattened particles; for example, a sequence holding a 1..1
                    // reference to a named group with a single particle receives that particle
                    // directly.
                    if (p.isPointless(this))
                    {
                        ListUtils.AddAll(simplifiedContentModel, g.getSimplifiedContentModel());
                    }
                    else if (this is AllModelGroup && g is AllModelGroup)
                    {
                        // An all group nested directly inside an all group is merged as well,
                        // whatever the occurrence bounds of the reference.
                        ListUtils.AddAll(simplifiedContentModel, g.getSimplifiedContentModel());
                    }
                    else
                    {
                        // Any other nested group stays as a single particle, which keeps its
                        // grouping and its occurrence bounds.
                        simplifiedContentModel.Add(p);
                    }
                }
                else
                {
                    // Element and wildcard particles are copied unchanged.
                    simplifiedContentModel.Add(p);
                }
            }
        }

        return simplifiedContentModel;

    }

    /**
     * Mark vulnerable subparticles
     *
     * @param isRepeatable true if this complex type may occur more than once
     */

    public virtual void markVulnerableSubParticles(bool isRepeatable)
    {
        // Vulnerability marking applies only when the enclosing content can repeat; nested groups
        // are still visited below in either case.
        if (isRepeatable)
        {
            // Part 1 of the Schema Representation Constraint: Content Type Restricts.
            // See the W3C spec Bug 3224 for why this is implemented in this way.
            int mandatory = 0;
            // mandatory ends up holding the number of particles that can be absent, either because
            // minOccurs is 0 or because the particle is emptiable.
            foreach (Particle p in contentModel)
            {
                if (p.getMinOccurs() == 0 || p.isEmptiable())
                {
                    mandatory++;
                }
            }

            // Example: if all three of three particles are optional, mandatory is 3 and every
            // particle is marked; if two of three are optional, mandatory is 2 and only the
            // required one is marked; if two or more particles are required, nothing is marked at
            // this level.
            if (mandatory == contentModel.Count)
            {
                // if all the particles are emptiable, mark all the elements of the group vulnerable
                foreach (Particle p in contentModel)
                {
                    p.setVulnerable(true);
                }
            }
            else if (mandatory == contentModel.Count - 1)
            {
                // mark the one essential element vulnerable
                foreach (Particle p in contentModel)
                {
                    if (p.getMinOccurs() != 0 && !p.isEmptiable())
                    {
                        p.setVulnerable(true);
                        // In this branch only one particle can pass the test, so the loop stops at
                        // it.
                        break;
                    }
                }
            }
        }

        // Each ModelGroupParticle passes down its own repeatability (maxOccurs above 1 or
        // unbounded), not this call's flag.
        foreach (Particle p in contentModel)
        {
            if (p is ModelGroupParticle)
            {
                p.markVulnerableSubParticles();
            }
        }
    }

    public override void lookForCycles(Stack<SchemaComponent> references, SchemaCompiler compiler)
    {
        // The stack holds the chain of groups currently being visited;
        // ModelGroupDefinition.lookForCycles reports a cycle when it finds itself already on the
        // stack.
        references.Push(this);
        foreach (Particle p in getParticles())
        {
            p.lookForCycles(references, compiler);
        }

        // Popped after the particles are visited, so sibling branches that reach the same group
        // are not mistaken for a cycle.
        references.Pop();
    }

    public override bool validate(SchemaCompiler compiler)
    {
        bool ok = true;
        // The &= accumulation lets every particle be validated so that all errors are reported,
        // except that an unresolved group reference ends the loop at once.
        foreach (Particle p in getParticles())
        {
            if (p is ModelGroupParticle)
            {
                ModelGroupParticle mparticle = (ModelGroupParticle)p;
                // A non-fatal resolve: tryToResolve may substitute an empty group with a warning
                // when dangling references are allowed, and throws otherwise.
                mparticle.tryToResolve(compiler, false);
                if (mparticle.isResolved())
                {
                    ok &= mparticle.getGroup().validate(compiler);
                }
                else
                {
                    String message = "Group " + mparticle.getTargetComponentName().getDisplayName() +
                                     " is referenced, but has not been declared";
                    compiler.error(message, this);
                    // Marked INCOMPLETE, unlike the INVALID status that this method uses for other
                    // failures.
                    setValidationStatus(SchemaValidationStatus.INCOMPLETE);
                    return false;
                }
            }
            else
            {
                ok &= p.validate(compiler);
            }
        }

        if (!ok)
        {
            // don't bother checking other things if we are invalid
            setValidationStatus(SchemaValidationStatus.INVALID);
            return false;
        }

        // check the consistency of local element declarations

        var elementDecls = new IntHashMap<ElementDecl>(20);

        // The fresh map, keyed by element fingerprint, is passed to every nested group that
        // checkElements reaches, so same-named elements anywhere in the tree are compared with
        // each other.
        ok &= checkElements(elementDecls, compiler);

        if (!ok)
        {
            setValidationStatus(SchemaValidationStatus.INVALID);
            return false;
        }

        return true;
    }

    /**
     * Check the consistency of local element declarations
     *
     * @param map the element declarations found so far, indexed by fingerprint
     * @param compiler the schema compiler
     * @return true if the declarations are consistent
     */
    protected internal virtual bool checkElements(IntHashMap<ElementDecl> map, SchemaCompiler compiler)
    {
        PreparedSchema sm = compiler.getPreparedSchema();
        // First, check local consistency
        ISet<ElementWildcard> wildcards = new HashSet<ElementWildcard>();
        // The map parameter is shared with nested calls, while wildcards is local, so the wildcard
        // check at the end only considers wildcards placed directly in this group.
        foreach (Particle p in getParticles())
        {
            if (p is ModelGroupParticle)
            {
                // The nested group has already reported its error, so failure is returned straight
                // away.
                if (!((ModelGroupParticle)p).getGroup().checkElements(map, compiler))
                {
                    return false;
                }
            }
            else if (p is ElementWildcard)
            {
                wildcards.Add((ElementWildcard)p);
            }
            else if (p is ElementParticle)
            {
                // An element particle must be resolved before its declaration can be compared.
                if (!p.isResolved())
                {
                    String message = "Unresolved reference to element " +
                                     Err.wrap(p.getTargetComponentName().getDisplayName());
                    compiler.error(message, this);
                    return false;
                }

                ElementDecl decl = ((ElementParticle)p).getDeclaration();
                int fingerprint = decl.getFingerprint();
                // The first declaration seen for a name is stored; any later declaration with that
                // name must match it in type and in type alternatives.
                ElementDecl existing = map.get(fingerprint);
                if (existing == null)
                {
                    map.put(fingerprint, decl);
                }
                else
                {
                    // Type identity is tested here with Equals, whereas the substitution-group
                    // check below uses isSameType.
                    if (!decl.getType().Equals(existing.getType()))
                    {
                        String message = "Two elements in the content model have the same name " +
                                         Err.wrap(decl.getDisplayName()) +
                                         " but different types. This violates the constraint " +
                                         "'Element Declarations Consistent'.";
                        compiler.error(message, this);
                        return false;
                    }

                    if (!decl.hasSameTypeTable(existing))
                    {
                        String message = "Two elements in the content model have the same name " +
                                         Err.wrap(decl.getDisplayName()) +
                                         " but different type alternatives. This violates the constraint " +
                                         "'Element Declarations Consistent'.";
                        compiler.error(message, this);
                        return false;
                    }
                }
            }
        }

        // Next, check global/local consistency
        IEnumerator<ElementDecl> locals = map.valueIterator();
        while (locals.MoveNext())
        {
            ElementDecl local = locals.Current;
            // For each global declaration in the map, any member of its substitution group whose
            // name appears in the map as a different declaration object is compared with that
            // global declaration, by type and by type table.
            if (local.isGlobal())
            {
                foreach (ElementDecl member in sm.getSubstitutionGroupMembers(local))
                {
                    ElementDecl localMember = map.get(member.getFingerprint());
                    if (localMember != null && localMember != member)
                    {
                        // this instance of the global member is not the one we want
                        if (!local.getType().isSameType(localMember.getType()))
                        {
                            String message = "An element " + Err.wrap(member.getDisplayName()) +
                                             " appears in the content model both as a local element and also" +
                                             " as a member of the substitution group of element " +
                                             Err.wrap(local.getDisplayName()) +
                                             ", and the two element declarations have different types. This violates the constraint" +
                                             " 'Element Declarations Consistent'.";
                            compiler.error(message, this);
                            setValidationStatus(SchemaValidationStatus.INVALID);
                            return false;
                        }

                        if (!local.hasSameTypeTable(localMember))
                        {
                            String message = "An element " + Err.wrap(member.getDisplayName()) +
                                             " appears in the content model both as a local element and also" +
                                             " as a member of the substitution group of element " +
                                             Err.wrap(local.getDisplayName()) +
                                             ", and the two element declarations have different type alternatives. This violates the constraint" +
                                             " 'Element Declarations Consistent'.";
                            compiler.error(message, this);
                            return false;
                        }
                    }
                }
            }
        }

        // Finally, check for violations of XSD 1.1 cta-0012
        if (wildcards.Count == 0 || compiler.getConfiguration().getXsdVersion() == Configuration.XSD10)
        {
            // constraint doesn't apply
            return true;
        }

        // we have a types alternatives clash if there is a wildcard that matches any global element name that appears
        // locally, but for which compiler.getPreparedSchema().getElementDeclaration(name) returns a differing Type Table

        locals = map.valueIterator();
        // Example: a local element e with its own type alternatives, a global element e with
        // different alternatives, and a strict or lax wildcard in this group that matches e fails
        // here; the same case with a skip wildcard passes.
        while (locals.MoveNext())
        {
            ElementDecl local = locals.Current;
            if (!local.isGlobal())
            {
                // Looks for a global declaration with the same name; a local element without one
                // cannot clash.
                ElementDecl global = (ElementDecl)compiler.getPreparedSchema()
                    .getElementDecl(local.getComponentName());
                if (global != null)
                {
                    foreach (ElementWildcard wc in wildcards)
                    {
                        Wildcard w = wc.getWildcard();
                        // A skip wildcard does not validate the element it matches, so only lax
                        // and strict wildcards count here.
                        if ((!w.getProcessContents().Equals("skip")) &&
                            w.matches(global.getComponentName(), true, compiler.getPreparedSchema(), null) &&
                            !local.hasSameTypeTable(global))
                        {
                            // complain
                            String message = "A local element " + Err.wrap(local.getDisplayName()) +
                                             " appears in the content model that has the same name as a global element " +
                                             "declaration that could match a strict or lax wildcard " +
                                             "in the content model. The table of type alternatives differs between the " +
                                             "local element declaration and the global element declaration, which violates " +
                                             "the Element Declarations Consistent constraint.";
                            compiler.error(message, this);
                            return false;
                        }
                    }
                }
            }
        }

        return true;
    }

    public SchemaType getElementParticleType(int elementName, Schema schema)
    {
        // Returns the first non-null type that any particle reports for the element name, in
        // particle order, or null when none does.
        foreach (Particle p in getParticles())
        {
            SchemaType type = p.getElementParticleType(elementName, schema);
            if (type != null)
            {
                return type;
            }
        }

        return null;
    }

    public int getElementParticleCardinality(int elementName, Schema schema)
    {
        // Starts at ALLOWS_ZERO, and particles that return that value are skipped.
        int c = StaticProperty.ALLOWS_ZERO;
        foreach (Particle p in getParticles())
        {
            int m = p.getElementParticleCardinality(elementName, schema);
            if (m != StaticProperty.ALLOWS_ZERO)
            {
                // A sequence combines cardinalities with Cardinality.sum, and any other compositor
                // combines them with union; for example, two exactly-once particles for the same
                // name allow more than one occurrence in a sequence, but exactly one under union.
                if (this is SequenceModelGroup)
                {
                    c = Cardinality.sum(c, m);
                }
                else
                {
                    c = Cardinality.union(c, m);
                }
            }
        }

        return c;
    }

    public bool containsElementWildcard()
    {
        // ModelGroupParticle forwards this question to its group, so wildcards in referenced
        // groups are found too.
        foreach (Particle p in getParticles())
        {
            if (p.containsElementWildcard())
            {
                return true;
            }
        }

        return false;
    }

    public void gatherAllPermittedElements(Schema schema, IntHashSet result, bool ignoreWildcards)
    {
        foreach (Particle p in getParticles())
        {
            // Each particle adds the element names it permits into the shared result set;
            // ignoreWildcards is passed through unchanged.
            p.gatherAllPermittedElements(schema, result, ignoreWildcards);
        }
    }

    public void compile(SchemaCompiler compiler)
    {
        foreach (Particle p in getParticles())
        {
            // A ModelGroupParticle forwards compilation to its referenced group.
            p.compile(compiler);
        }
    }

    public override bool fixup(SchemaCompiler compiler)
    {
        // The status guard makes the body run once; it is set to VALIDATING before the particles
        // are fixed up, so any call that re-enters during the loop skips the body.
        if (getFixupStatus() == SchemaValidationStatus.UNVALIDATED)
        {
            setFixupStatus(SchemaValidationStatus.VALIDATING);
            foreach (Particle p in contentModel)
            {
                p.fixup(compiler);
            }

            // Cycle detection runs after particle fixup, starting from an empty stack; a
            // SchemaException reporting a circular group can propagate from here.
            lookForCycles(new Stack<SchemaComponent>(), compiler);
        }

        // The status is set to VALIDATED on every call, including repeat calls, and true is
        // returned without consulting the results of the particles' fixup.
        setFixupStatus(SchemaValidationStatus.VALIDATED);
        return true;
    }


    public Term getTerm()
    {
        // A model group is its own term, whereas ModelGroupParticle.getTerm returns the group it
        // refers to.
        return this;
    }

    public virtual void serialize(SchemaModelSerializer serializer)
    {
        string compositor = getCompositorName();
        // Writes one element named after the compositor, with each particle's serialization nested
        // inside it.
        serializer.startElement(compositor);

        foreach (Particle particle in getParticles())
        {
            particle.serializeParticle(serializer);
        }

        serializer.endElement();
    }

    public override FunctionItem getComponentAsFunction()
    {
        ModelGroup thisModelGroup = this;
        // The keys are class, implementation, compositor and particles; particles yields one
        // accessor function per particle, and any other key yields the empty sequence.
        return accessorFunction((arg) => {
            var key = arg.head().getStringValue();
            switch (key)
            {
                case "class": 
                    return SV_MODEL_GROUP;
                case "implementation":
                    return new ObjectValue<ModelGroup>(thisModelGroup);
                case "compositor":
                    return new StringValue(getCompositorName());
                case "particles":
                    var particles = new List<Item>();
                    foreach (var p in getParticles())
                    {
                        particles.Add(p.getComponentAsFunction());
                    }

                    return SequenceExtent.makeSequenceExtent(particles);
                default:
                    return EmptySequence.INSTANCE;
            }
        });
    }
}
