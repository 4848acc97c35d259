using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Configuration = Saxon.Eej.config.EnterpriseConfiguration;

namespace Saxon.Eej.ee.schema;

/// <summary>
/// Class <c>KeyRef</c> represents a schema keyref element.
/// </summary>
public class KeyRef : IdentityConstraint, ComponentReference
{

    private StructuredQName targetQName;
    private bool dangling = false;
    private IdentityConstraint target;

    /// <summary>
    /// Create an unfilled KeyRef
    /// </summary>
    public KeyRef() { }

    /// <summary>
    /// Create a keyRef object and supply the referenced key name.
    /// </summary>
    /// <param name="refer">the name of the key to be referenced</param>
    /// <param name="config">The Saxon configuration. This information is needed before fixup is called,
    /// to support message diagnostics that give the full path of the schema component being validated.</param>
    public KeyRef(Configuration config, StructuredQName refer)
    {
        // The configuration must be set before anything else so that diagnostics raised during
        // resolution can report the full component path.
        setConfiguration(config);     // this must be done early, for use in diagnostics
        setTargetComponentName(refer);
    }

    /// <summary>
    /// Get the string name of this schema component type
    /// </summary>
    /// <returns>the string "keyref"</returns>
    public override string getConstraintCategory()
    {
        return "keyref";
    }

    /// <summary>
    /// Get the name of the component being referenced.
    /// </summary>
    /// <returns>the QName of the target component</returns>
    public StructuredQName getTargetComponentName()
    {
        return targetQName;
    }


    /// <summary>
    /// Set the key name to be referenced
    /// </summary>
    /// <param name="target">the name of the key to be referenced</param>
    public void setTargetComponentName(StructuredQName target)
    {
        targetQName = target;
    }


    /// <summary>
    /// Set the key to be referenced
    /// </summary>
    /// <param name="key">the object of the key to be referenced</param>
    public void setTargetKey(IdentityConstraint key)
    {
        this.target = key;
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
        if (!dangling && target == null)
        {
            // The target is looked up only while it is still unknown and has not yet dangled.
            // A target set by setTargetKey or found earlier is kept.
            target = compiler.getPreparedSchema().getIdentityConstraint(getTargetComponentName());
            if (target == null)
            {
                dangling = true;
            }
        }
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
    /// Get the target keyref component.
    /// </summary>
    /// <remarks>The target might not have been fixed up at this stage if it is forwards referenced. Calling this method causes a fixup of the target.</remarks>
    /// <returns>The target object</returns>
    /// <exception cref="MissingComponentException">if the target of the reference is not in the schema</exception>
    public SchemaComponent getTarget()
    {
        if (target == null)
        {
            throw new MissingComponentExceptionImpl(this);
        }
        return target;
    }

    public int getSymbolSpace()
    {
        return 807;
    }

    /**
     * Check the key constraint
     *
     * @param compiler the schema compiler
     * @return true if the constraint is satisfied
     * @throws SchemaException if the key constraint is violated
     */
    public override bool fixup(SchemaCompiler compiler)
    {
        // The status goes to VALIDATING before the target is resolved. This marks a fixup in
        // progress and stops it being re-entered. Any later call skips straight to VALIDATED.
        if (getFixupStatus() == SchemaValidationStatus.UNVALIDATED)
        {
            setFixupStatus(SchemaValidationStatus.VALIDATING);
            IdentityConstraint referees = (IdentityConstraint)PreparedSchema.validateReference(this, compiler, false);
            if (referees == null)
            {
                setFixupStatus(SchemaValidationStatus.INVALID);
                return false;
            }
            else if (referees is KeyRef)
            {
                compiler.error("The key reference " + Err.wrap(getTargetComponentName().getDisplayName()) +
                    " refers to a key reference, not to a key or unique constraint", this);
                // A keyref cannot reference another keyref, so the target is cleared. Any later
                // getTarget then throws instead of handing back that keyref.
                target = null;
                setFixupStatus(SchemaValidationStatus.INVALID);
                return false;
            }
            // The referenced key or unique constraint is fixed up as part of this keyref's fixup.
            referees.fixup(compiler);
        }
        setFixupStatus(SchemaValidationStatus.VALIDATED);
        return true;
    }

    public override bool validate(SchemaCompiler compiler)
    {
        // All problems are reported, not just the first. The base checks run first, and the result
        // combines with the reference checks below.
        bool ok = base.validate(compiler);

        tryToResolve(compiler, false);
        if (target == null)
        {
            compiler.error("Identity constraint " + Err.wrap(getTargetComponentName().getDisplayName()) +
                    " is referenced, but has not been declared", this);
            ok = false;
        }
        else if (target is KeyRef)
        {
            compiler.error("The key reference " + Err.wrap(getTargetComponentName().getDisplayName()) +
                " refers to a key reference, not to a key or unique constraint", this);
            ok = false;
        }
        else if (getFields().Count != target.getFields().Count)
        {
            compiler.error("The key reference " + Err.wrap(getTargetComponentName().getDisplayName()) +
                " has a different number of fields from the identity constraint that it references", this);
            ok = false;
        }

        return ok;
    }

}
