/*
 * Represents a named, top-level model group that content models refer to by name, reusing the
 * particle list and validation inherited from ModelGroup. It adds the group's qualified name, an
 * optional link to the group it redefines, and its own cycle detection, which throws when this
 * definition is reached again while it is still on the traversal stack. Validation of a
 * redefinition wraps both groups in synthetic element-only complex types based on xs:anyType and
 * checks that the new group is subsumed by the old one, and then runs the inherited checks.
 */
namespace Saxon.Eej.ee.schema;

using System;
using System.Collections;
using System.Collections.Generic;
using Saxon.Eej.config;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Ejavax.xml.transform;

/**
 * A named model group definition in a schema (xs:modelGroupDefinition element)
 */

public class ModelGroupDefinition : ModelGroup, SerializableSchemaComponent
{
    /// <summary>
    /// Replaces the base class's "class" value in this definition's accessor function.
    /// </summary>
    private static readonly StringValue SV_MODEL_GROUP_DEFINITION =
        new StringValue(Latin1.of("Model Group Definition"));

    private StructuredQName modelGroupName;

    /// <summary>
    /// Set when this definition redefines another group; validate then checks that this group is a
    /// valid restriction of it.
    /// </summary>
    private ModelGroupDefinition redefinedModelGroupDefinition;

    public ModelGroupDefinition(EnterpriseConfiguration config, SourceLocator locator)
    {
        setLocator(locator);
        setConfiguration(config);
    }

    public void setRedefinedModelGroupDefinition(ModelGroupDefinition other)
    {
        redefinedModelGroupDefinition = other;
    }

    public void setModelGroupName(StructuredQName nameCode)
    {
        modelGroupName = nameCode;
    }

    public StructuredQName getModelGroupName()
    {
        return modelGroupName;
    }

    public string getName()
    {
        // Throws if setModelGroupName has not been called, because modelGroupName is then null.
        return modelGroupName.getLocalPart();
    }

    public NamespaceUri getTargetNamespace()
    {
        return modelGroupName.getNamespaceUri();
    }

    public override bool isEmptiable()
    {
        // The group is emptiable only when every particle is; an empty particle list yields true.
        foreach (Particle p in getParticles())
        {
            if (!p.isEmptiable())
            {
                return false;
            }
        }

        return true;
    }

    public override bool isPointless(ModelGroup container)
    {
        // A definition with zero or one particle adds no grouping of its own, so a 1..1 reference
        // to it can be flattened into the container; the container itself is not consulted.
        return contentModel.Count == 0 || contentModel.Count == 1;
    }

    public override void lookForCycles(Stack<SchemaComponent> references, SchemaCompiler compiler)
    {
        // Finding this definition already on the stack means that a chain of references leads back
        // to it.
        if (references.Contains(this))
        {
            String message = "The definition of group " + Err.wrap((getModelGroupName().getDisplayName())) +
                             " is circular";
            // The content model is cleared before throwing, so any later walk over this group
            // finds no particles and cannot follow the cycle again.
            contentModel = new List<Particle>(20);
            throw new SchemaException(message, this);
        }

        base.lookForCycles(references, compiler);
    }


    /**
     * Validate this component
     *
     * @param compiler the Schema Compiler
     * @return true if validation succeeds
     */
    public override bool validate(SchemaCompiler compiler)
    {
        var ok = true;
        // When isValidationNeeded reports false, the result is true with no further checks.
        if (!isValidationNeeded())
        {
            return true;
        }

        setValidationStatus(SchemaValidationStatus.VALIDATING);

        // A definition must hold a particle; an empty definition substituted for an unknown group
        // reference fails here if it is validated.
        if (contentModel == null || contentModel.Count == 0)
        {
            String message = "The group should contain 'all' or 'sequence' or 'choice'";
            compiler.error(message, this);
            setValidationStatus(SchemaValidationStatus.INVALID);
            return false;
        }

        if (redefinedModelGroupDefinition != null)
        {
            // The base group must be a valid restriction of this one
            // 572 is the fingerprint of xs:anyType
            TypeReference particleType = new TypeReference(572, getConfiguration(), this);
            particleType.setTarget(AnyType.INSTANCE);

            // The current group is equivalent to a complex type that has this group as its content model:
            UserComplexType current = new UserComplexType(compiler.getConfiguration(), this);
            ModelGroupParticle currentMGP = new ModelGroupParticle(compiler.getConfiguration(), null);
            currentMGP.setTarget(this);
            current.setParticle(currentMGP);
            current.setVariety(ComplexVariety.ELEMENT_ONLY);
            current.setBaseTypeReference(particleType);
            current.validate(compiler);

            // Similarly for the redefined group, which typically references the current group:
            UserComplexType redefined = new UserComplexType(compiler.getConfiguration(), redefinedModelGroupDefinition);
            ModelGroupParticle redefinedMGP = new ModelGroupParticle(compiler.getConfiguration(), null);
            redefinedMGP.setTarget(redefinedModelGroupDefinition);
            redefined.setParticle(redefinedMGP);
            redefined.setVariety(ComplexVariety.ELEMENT_ONLY);
            redefined.setBaseTypeReference(particleType);
            redefined.validate(compiler);

            // Check the current type for a valid restriction. This isn't 100% right, because we're doing
            // the compile-time checks that we could really only do at run-time.
            String errorMessage = current.isSubsumedBy(redefined, compiler);
            // isSubsumedBy returns null when the restriction holds and otherwise returns the
            // reason, which is appended to the error.
            if (errorMessage != null)
            {
                compiler.error(
                    "Group " + getName() + " is not a valid restriction of the group that it redefines. " +
                    errorMessage, this);
                // A failed restriction check does not skip the inherited particle and element
                // checks, so their errors are reported as well.
                ok = false;
            }
        }

        ok &= base.validate(compiler);
        // The status records the combined outcome of the redefinition check and the base
        // validation.
        setValidationStatus(ok ? SchemaValidationStatus.VALIDATED : SchemaValidationStatus.INVALID);
        return ok;
    }

    public bool isSameGroup(ModelGroupDefinition other)
    {
        // Two definitions count as the same when they are the same object, or when they share a
        // qualified name and a source location.
        return this == other || (getModelGroupName().Equals(other.getModelGroupName()) && hasSameLocation(other));
    }

    public override void serialize(SchemaModelSerializer serializer)
    {
        // This id is what ModelGroupParticle.serializeParticle emits as its ref attribute, so
        // references do not repeat the group's content.
        string modelGroupId = serializer.getId(this, true);
        serializer.startElement("modelGroupDefinition");
        serializer.emitAttribute("id", modelGroupId);
        serializer.emitAttribute("name", getName());
        // targetNamespace is omitted when the namespace is null or empty.
        if (getTargetNamespace() != null && !getTargetNamespace().isEmpty())
        {
            serializer.emitAttribute("targetNamespace", getTargetNamespace().ToString());
        }

        // Particles are written directly inside modelGroupDefinition, with no separate compositor
        // element.
        foreach (Particle particle in getParticles())
        {
            particle.serializeParticle(serializer);
        }

        serializer.endElement();
    }

    public override string getCompositorName()
    {
        return "modelGroupDefinition";
    }

    public override FunctionItem getComponentAsFunction()
    {
        var thisDefinition = this;
        // The inherited accessor is built once here and returned for the "model group" key; it
        // reports this same object, with modelGroupDefinition as its compositor.
        var modelGroupFunction = base.getComponentAsFunction();

        return accessorFunction((arg) => {
            var key = arg.head().getStringValue();
            switch (key)
            {
                case "class":
                    return SV_MODEL_GROUP_DEFINITION;
                case "implementation":
                    return new ObjectValue<ModelGroupDefinition>(thisDefinition);
                case "name":
                    return new StringValue(getName(), BuiltInAtomicType.NCNAME);
                case "target namespace":
                    return new AnyURIValue(getTargetNamespace().toUnicodeString());
                case "model group":
                    return modelGroupFunction;
                default:
                    return EmptySequence.INSTANCE;
            }
        });
    }
}
