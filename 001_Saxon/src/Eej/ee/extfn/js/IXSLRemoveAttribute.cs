using Saxon.Hej.expr;
using Saxon.Hej.style;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.extfn.js;

/// <summary>
/// Implements the ixsl:remove-attribute extension instruction.
/// Syntax:
/// &lt;ixsl:remove-attribute object="expression" name="name]"/&gt;
/// </summary>

public class IXSLRemoveAttribute : StyleElement {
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

            switch (attributeName) {
                case "name":
                    // name is an attribute value template, trimmed first, so surrounding
                    // whitespace is dropped before any {…} parts are evaluated.
                    var trimmed1 = Whitespace.trim(att.getValue());
                    name = makeAttributeValueTemplate(trimmed1, att);
                    break;
                case "object":
                    var object1 = att.getValue();
                    @object = makeExpression(object1, att);
                    break;
                default:
                    checkUnknownAttribute(nc);
                    break;
            }
        }

        // If object is omitted, the context item "." is used. A null location is passed because no
        // attribute holds this text.
        if (@object == null) {
            @object = makeExpression(".", null);
        }
        // name is required; its absence is reported but the attribute loop is not stopped.
        if (name == null) {
            reportAbsence("name");
        }
    }

    /**
     * Perform validation.
     *
     * @param decl The style declaration
     * @throws XPathException if there is a static error
     */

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
        // We don't create a dedicated instruction; we just rewrite "ixsl:" instructions as IXSLFunctionCalls.
        // The instructions are designed to work seamlessly with value-of() and curly brackets.
        var call = IXSLFunctionSet.getInstance().makeFunction("remove-attribute", 2).makeFunctionCall(name, @object);
        // The generated call does not pass through normal XPath parsing, so it needs its static
        // context set explicitly.
        call.setRetainedStaticContext(makeRetainedStaticContext());
        return call;
    }
}
