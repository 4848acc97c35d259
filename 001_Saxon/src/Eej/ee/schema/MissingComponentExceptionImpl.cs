namespace Saxon.Eej.ee.schema;

using System;
using Saxon.Hej.type;

/**
 * This exception (which in Saxon-EE is thrown only if debugging options are set)
 * indicates that a component (in practice, a component that only makes sense in
 * the context of some other component) was missing, that is to say, an identified
 * component could not be found in the configuration.
 */

public class MissingComponentExceptionImpl : MissingComponentException
{
    private readonly ComponentReference reference;

    /// <summary>
    /// The base message leaves the name blank when the reference has no target name, so
    /// construction never fails on that.
    /// </summary>
    public MissingComponentExceptionImpl(ComponentReference @ref) : base("Unresolved reference to schema component " +
                                                                          (@ref.getTargetComponentName() == null ? "" : @ref.getTargetComponentName().getDisplayName()))
    {
        reference = @ref;
    }

    public ComponentReference getComponentReference()
    {
        return reference;
    }

    /// <summary>
    /// Builds a fuller message from the reference; any exception while reading its parts falls back
    /// to the plain message from the constructor.
    /// </summary>
    public override string getMessage()
    {
        try
        {
            String type = SymbolSpace.getSymbolSpaceName(reference.getSymbolSpace());
            String name = reference.getTargetComponentName().getEQName();
            reference.getSystemId().EndsWith("override.xsl");
            return "The schema contains an unresolved reference to " + type + " " + name +
                   " at line " + reference.getLineNumber() + " in " + reference.getSystemId();
        }
        catch (Exception)
        {
            return Message;
        }
    }
}
