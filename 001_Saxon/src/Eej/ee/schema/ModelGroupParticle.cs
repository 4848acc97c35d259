/*
 * Represents a particle that refers to a model group, usually a named definition, and forwards
 * questions about element types, cardinality, wildcards, permitted elements and compilation to
 * that group once the reference is resolved. Resolution is lazy: tryToResolve looks the name up in
 * the prepared schema, then either stores the group, substitutes an empty named definition with a
 * warning when dangling references are allowed and the call is non-fatal, or throws. Until a
 * target is stored, getTarget and the methods that go through getGroup throw
 * MissingComponentExceptionImpl, which fixup catches to mark the particle INCOMPLETE.
 */
namespace Saxon.Eej.ee.schema;

using System;
using System.Collections;
using System.Collections.Generic;
using Saxon.Eej.config;
using Saxon.Hej.expr;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.z;
using Saxon.Ejavax.xml.transform;

public class ModelGroupParticle : Particle
{
    public ModelGroupParticle(EnterpriseConfiguration config, SourceLocator locator)
    {
        setLocator(locator);
        setConfiguration(config);
    }

    public override bool isResolved()
    {
        // The reference counts as resolved once a target has been stored, either by setTarget or
        // by tryToResolve.
        return target != null;
    }

    /**
     * Get the model group to which this refers
     *
     * @return the referenced model group
     */
    public ModelGroup getGroup()
    {
        return (ModelGroup)getTarget();
    }

    public override int getSymbolSpace()
    {
        return 804;
    }

    public override bool isEmptiable()
    {
        // minOccurs 0 is tested first, so an optional reference does not need its group to be
        // resolved.
        return getMinOccurs() == 0 || getGroup().isEmptiable();
    }

    /**
     * Perform any remaining work needed to make the component usable.
     *
     * @param compiler the Schema Compiler
     */
    public override bool fixup(SchemaCompiler compiler)
    {
        // A null result from validateReference marks the particle INVALID and ends fixup.
        var improper = PreparedSchema.validateReference(this, compiler, false);
        if (improper == null)
        {
            setFixupStatus(SchemaValidationStatus.INVALID);
            return false;
        }

        try
        {
            // Cycle detection can reach groups that are not yet resolved; that case is caught
            // below and leaves the particle INCOMPLETE instead of failing.
            lookForCycles(new Stack<SchemaComponent>(), compiler);
        }
        catch (MissingComponentException)
        {
            // can happen, we haven't checked things yet
            setFixupStatus(SchemaValidationStatus.INCOMPLETE);
            return false;
        }

        setFixupStatus(SchemaValidationStatus.VALIDATED);
        return true;
    }

    public override void lookForCycles(Stack<SchemaComponent> references, SchemaCompiler compiler)
    {
        if (references.Contains(this))
        {
            
            throw new SchemaException("The definition of group " +
                Err.wrap((getTargetComponentName().getDisplayName())) + " is circular" );
        }
        // Resolving on demand lets cycle detection run before validation has resolved references;
        // the group then pushes itself and checks its own particles.
        tryToResolve(compiler, false);
        if (isResolved()) {
            getGroup().lookForCycles(references, compiler);
        }
    }

    public override SchemaComponent getTarget()
    {
        if (target == null)
        {
            // An unresolved reference therefore makes getGroup, and everything that delegates to
            // it, throw instead of returning null.
            throw new MissingComponentExceptionImpl(this);
        }

        return target;
    }

    /**
     * Resolve the component reference, if this has not already been done
     */

    public override void tryToResolve(SchemaCompiler compiler, bool fatal)
    {
        if (target == null)
        {
            // The lookup happens only while no target is stored; a target that is already set is
            // kept.
            target = compiler.getPreparedSchema().getGroup(getTargetComponentName());
        }

        if (target == null)
        {
            String name = getTargetComponentName().getEQName();
            // When dangling references are allowed and the call is non-fatal, an empty definition
            // with the same name is substituted; a 1..1 reference to it is flattened away because
            // it is pointless, but validating that definition reports that it has no content.
            if (compiler.isAllowDanglingReferences() && !fatal)
            {
                compiler.warning("Unknown model group " + name + " (substituting empty group)", "SXSD1006", this);
                var dummyModelGroup = new ModelGroupDefinition(getConfiguration(), this);
                dummyModelGroup.setModelGroupName(getTargetComponentName());
                target = dummyModelGroup;
            }
            else
            {
                throw new SchemaException("Unknown model group " + name, this);
            }
        }
    }

    public override bool isPointless(ModelGroup container)
    {
        // For example, minOccurs 1 and maxOccurs 1 referring to a definition with a single
        // particle is pointless, so the container's simplified model takes that definition's
        // flattened particles in place of this reference.
        return getMinOccurs() == 1 && getMaxOccurs() == 1 && ((ModelGroup)getTarget()).isPointless(container);
    }

    public override SchemaType getElementParticleType(int elementName, Schema schema)
    {
        return getGroup().getElementParticleType(elementName, schema);
    }

    public override int getElementParticleCardinality(int elementName, Schema schema)
    {
        // The group's cardinality for the element is scaled by this particle's occurrence range;
        // for example, an element that occurs exactly once in the group, referenced here with
        // maxOccurs unbounded, may occur many times.
        return Cardinality.multiply(
            getGroup().getElementParticleCardinality(elementName, schema),
            Particle.computeParticleCardinality(getMinOccurs(), getMaxOccurs()));
    }

    public override bool containsElementWildcard()
    {
        return getGroup().containsElementWildcard();
    }

    public override void gatherAllPermittedElements(Schema schema, IntHashSet result, bool ignoreWildcards)
    {
        getGroup().gatherAllPermittedElements(schema, result, ignoreWildcards);
    }


    public override void markVulnerableSubParticles()
    {
        // -1 is the unbounded maxOccurs value, which serializeParticle writes as unbounded, so a
        // group that can repeat is passed true.
        getGroup().markVulnerableSubParticles(getMaxOccurs() > 1 || getMaxOccurs() == -1);
    }

    public override bool validate(SchemaCompiler compiler)
    {
        switch (getValidationStatus())
        {
            case SchemaValidationStatus.VALIDATED:
                return true;
            case SchemaValidationStatus.INVALID:
                return false;
            case SchemaValidationStatus.VALIDATING:
                // circular group reference
                return false;
            default:
                // validateReference handles the reference; the isResolved test below then decides
                // whether the group itself can be validated.
                var mg = (ModelGroup)PreparedSchema.validateReference(this, compiler, false);
                if (isResolved())
                {
                    var ok = mg.validate(compiler);
                    if (ok)
                    {
                        // A repeatable reference is rejected when the group's first particle
                        // refers to an all group.
                        if (getMaxOccurs() == -1 || getMaxOccurs() > 1)
                        {
                            IList<Particle> mparticles = mg.getParticles();
                            if (mparticles.Count != 0)
                            {
                                Particle p = mparticles[0];
                                if (p is ModelGroupParticle && p.getTerm() is AllModelGroup)
                                {
                                    compiler.error("A group defined using <xs:all> cannot occur more than once", this);
                                    ok = false;
                                }
                            }
                        }
                    }

                    // Vulnerable marking runs for any repeatable reference, even when the group
                    // has failed validation.
                    if (getMaxOccurs() > 1 || getMaxOccurs() == -1)
                    {
                        mg.markVulnerableSubParticles(true);
                    }

                    return ok;
                }
                else
                {
                    setValidationStatus(SchemaValidationStatus.INVALID);
                    return false;
                }
        }
    }

    public override void compile(SchemaCompiler compiler)
    {
        ((ModelGroup)getTarget()).compile(compiler);
    }

    public override Term getTerm()
    {
        return getGroup();
    }

    public override void elaborate(SchemaCompiler compiler)
    {
        getGroup().elaborate(compiler);
    }

    /**
     * Serialize the component, using a supplied SchemaModelSerializer. This method is used
     * when serializing model groups. The method is overridden in ModelGroupDefinition.
     *
     * @param serializer the serializer to use
     */

    public override void serializeParticle(SchemaModelSerializer serializer)
    {
        serializer.startElement("modelGroupParticle");
        serializer.emitAttribute("minOccurs", getMinOccurs() + "");
        // A negative maxOccurs is written as unbounded.
        serializer.emitAttribute("maxOccurs", getMaxOccurs() >= 0 ? getMaxOccurs() + "" : "unbounded");

        // A named definition is emitted as a ref to its serializer id, the same id
        // ModelGroupDefinition.serialize writes; an anonymous group is serialized inline.
        if (getGroup() is ModelGroupDefinition)
        {
            serializer.emitAttribute("ref", serializer.getId(getGroup(), false));
        }
        else
        {
            getGroup().serialize(serializer);
        }

        serializer.endElement(); // modelGroupParticle
    }
}
