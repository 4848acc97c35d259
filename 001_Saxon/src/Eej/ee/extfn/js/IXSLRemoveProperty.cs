using Saxon.Hej.expr;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.extfn.js;

/// <summary>
/// Implements the ixsl:remove-property extension instruction.
/// Syntax:
/// &lt;ixsl:remove-property object="expression" name="name]"/&gt;
/// </summary>

public class IXSLRemoveProperty : StyleElement {
    private Expression name;
    private Expression @object;

    /// <summary>Determine whether this node is an instruction.</summary>
    /// <returns>true</returns>

    public override bool isInstruction() => true;

    /// <summary>
    /// Determine whether the content of the element is a sequence constructor
    /// </summary>
    /// <returns>false</returns>

    protected internal override bool mayContainSequenceConstructor() => false;

    /// <summary>
    /// Handle an attribute of this node.
    /// </summary>
    protected internal override void prepareAttributes() {
        foreach (var att in attributes()) {
            var nc = att.getNodeName();
            var attributeName = nc.getDisplayName();
            var value = att.getValue();

            switch (attributeName) {
                case "name":
                    // Trimming before making the template means name=" foo " refers to "foo".
                    var trimmed1 = Whitespace.trim(value);
                    name = makeAttributeValueTemplate(trimmed1, att);
                    break;
                case "object":
                    var object1 = value;
                    @object = makeExpression(object1, att);
                    break;
                default:
                    checkUnknownAttribute(nc);
                    break;
            }
        }

        // Unlike remove-attribute, an omitted object here defaults to ixsl:window(), not to the
        // context item. That call is a Stub, so it only fails if evaluated.
        if (@object == null) {
            try {
                @object = IXSLFunctionSet.getInstance().makeFunction("window", 0).makeFunctionCall();
            } catch (XPathException e) {
                compileError(e);
            }
        }
        if (name == null) {
            reportAbsence("name");
        }
    }

    /// <summary>
    /// Perform validation.
    /// </summary>
    /// <param name="decl">The style declaration</param>
    /// <exception cref="XPathException">if there is a static error</exception>

    public override void validate(ComponentDeclaration decl) {
        checkEmpty();
        name = typeCheck("name", name);
        @object = typeCheck("object", @object);
    }

    /// <summary>
    /// Compile the instruction
    /// </summary>
    /// <param name="exec">the executable</param>
    /// <param name="decl">the enclosing declaration</param>
    /// <returns>the generated instruction</returns>
    /// <exception cref="XPathException">if compile failed</exception>
    public override Expression compile(Saxon.Hej.style.Compilation exec, ComponentDeclaration decl) {
        // The function takes name first and object second, the reverse of the attribute order in
        // the syntax shown above.
        var call = IXSLFunctionSet.getInstance().makeFunction("remove-property", 2).makeFunctionCall(name, @object);
        call.setRetainedStaticContext(makeRetainedStaticContext());
        return call;
    }
}
