using Saxon.Ejavax.xml.transform;
using Saxon.Hej.om;
using Configuration = Saxon.Eej.config.EnterpriseConfiguration;

namespace Saxon.Eej.ee.schema;

/// <summary>
/// A reference to a key or unique constraint (as opposed to a keyref).
/// </summary>
public class IdentityConstraintReference : SchemaStructure, ComponentReference
{

    private StructuredQName targetQName;
    private bool dangling = false;
    private IdentityConstraint target;
    private int expectedKind;
    /// <summary>
    /// Create an unfilled ConstraintKeyReference
    /// </summary>
    public IdentityConstraintReference()
    {
    }

    /// <summary>
    /// Create a ConstraintKeyReference for a particular key name and kind of constraint
    /// </summary>
    /// <param name="targetQName">The name of the key or constraint being referenced</param>
    /// <param name="kind">The kind of reference: for example key or unique</param>
    /// <param name="config">The Saxon configuration. This information is needed before
    /// fixup is called, to support message diagnostics that give the full path of the
    /// schema component being validated.</param>
    /// <param name="locator">location of the construct that is the source of the reference (typically the keyref component)</param>
    public IdentityConstraintReference(StructuredQName targetQName, int kind, Configuration config, SourceLocator locator)
    {
        // The configuration must be set before anything else so that diagnostics raised during
        // resolution can report the full component path.
        setConfiguration(config);     // this must be done early, for use in diagnostics
        this.targetQName = targetQName;
        expectedKind = kind;
        if (locator != null)
        {
            setLocator(locator);
        }
    }

    /// <summary>
    /// Get the kind of constraint expected (key or unique)
    /// </summary>
    /// <returns>the required kind of identity constraint</returns>
    public int getExpectedKindOfConstraint()
    {
        return expectedKind;
    }

    /// <summary>
    /// Test whether the item has been resolved.
    /// </summary>
    /// <returns>true if the item has been resolved (or after attempts to resolve it have failed)</returns>
    public bool isResolved()
    {
        return target is not null;
    }

    /// <summary>
    /// Test whether the reference has been found to dangle, that is, to refer to a non-existent component
    /// </summary>
    /// <returns>true if the reference is found to dangle</returns>
    public bool isDangling()
    {
        return dangling;
    }

    /// <summary>
    /// Set the target of this reference as a key constraint
    /// </summary>
    /// <param name="target">the constraint to which this is a reference</param>
    public void setTarget(IdentityConstraint target)
    {
        this.target = target;
        targetQName = target.getConstraintName();
        if (target is Key)
        {
            expectedKind = 599;
        }
        else if (target is Unique)
        {
            expectedKind = 625;
        }
        else if (target is KeyRef)
        {
            expectedKind = 600;
        }
    }

    /// <summary>
    /// Get the qualified name of the component being referenced.
    /// </summary>
    /// <returns>the QName of the target component</returns>
    public StructuredQName getTargetComponentName()
    {
        return targetQName;
    }

    /// <summary>
    /// Both this reference and KeyRef look names up in symbol space 807.
    /// </summary>
    public int getSymbolSpace()
    {
        return 807;
    }

    /// <summary>
    /// Get the target of the reference.
    /// </summary>
    /// <remarks>The target might not have been fixed up at this stage if it is forwards referenced. Calling this method causes a fixup of the target.</remarks>
    /// <returns>The target object</returns>
    /// <exception cref="MissingComponentException">if the target of the reference is not in the schema</exception>
    public Hej.type.SchemaComponent getTarget()
    {
        if (target == null)
        {
            throw new MissingComponentExceptionImpl(this);
        }
        return target;
    }

    /// <summary>
    /// Attempt to resolve the component
    /// </summary>
    /// <param name="compiler">the SchemaCompiler (contains the name pool and the schema)</param>
    /// <param name="fatal">set to true if this is the second (fatal) attempt to resolve the reference</param>
    public void tryToResolve(SchemaCompiler compiler, bool fatal)
    {

        // resolution must be tried for each referring component, in case two referring components (for example an
        // element declaration and a complex type) refer to the same target

        if (!dangling)
        {
            if (target == null)
            {
                target = compiler.getPreparedSchema().getIdentityConstraint(getTargetComponentName());
            }
            if (target == null)
            {
                dangling = true;
            }
        }
    }
}
