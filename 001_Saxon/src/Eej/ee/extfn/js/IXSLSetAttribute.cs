using System;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.style;
using Saxon.Hej.sxpath;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using Array = System.Array;
using Whitespace = Saxon.Hej.value.Whitespace;

namespace Saxon.Eej.ee.extfn.js {
    /// <summary>
    /// Implements the XSLT 3.0 extension instruction ixsl:set-attribute
    /// <p>The syntax is:</p>
    /// <code>
    /// &lt;ixsl:set-attribute name="internal" select="expression"/&gt;
    /// </code>
    /// <p>or:</p>
    /// <code>
    /// &lt;ixsl:set-attribute name="internal"&gt;
    ///    content-constructor
    /// &lt;/ixsl:set-attribute&gt;
    /// </code>
    /// </summary>
    public class IXSLSetAttribute : StyleElement
    {
        /*@Nullable*/
        private Expression name;
        /*@Nullable*/
        private Expression select;
        /*@Nullable*/
        private Expression @object;

        /*@NotNull*/
        /// <summary>
        /// Determine whether this node is an instruction.
        /// We return true for all these elements, no matter whether they appear in
        /// Saxon-defined namespace or uri-qualified-name
        /// </summary>
        /// <returns>true for an instruction, false for a declaration</returns>
        public override bool isInstruction() {
            return true;
        }

        /// <summary>
        /// Content is given only through select; validate calls checkEmpty, so child content is
        /// rejected.
        /// </summary>
        protected internal override bool mayContainSequenceConstructor() {
            return false;
        }

        /// <summary>
        /// Process the attributes
        /// </summary>
        protected internal override void prepareAttributes() {
            foreach (AttributeInfo at in attributes()) {
                NodeName nodeName = at.getNodeName();
                string f = nodeName.getDisplayName();
                if (f.Equals("name")) {
                    // The name is trimmed before it becomes an attribute value template, so
                    // leading and trailing spaces never reach the attribute name.
                    String expression = Whitespace.trim(at.getValue());
                    name = makeAttributeValueTemplate(expression, at);
                } else if (f.Equals("select")) {
                    String expression = at.getValue();
                    select = makeExpression(expression, at);
                } else if (f.Equals("object")) {
                    String expression = at.getValue();
                    @object = makeExpression(expression, at);
                } else {
                    checkUnknownAttribute(nodeName);
                }
            }

            // Without an object attribute, the attribute is set on the context item.
            if (@object == null) {
                @object = makeExpression(".", null);
            }

            if (name == null) {
                reportAbsence("name");
            }

            // Although the element comment shows a content form, select is required here, because
            // content is not allowed.
            if (select == null) {
                reportAbsence("select");
            }
        }

        public override void validate(ComponentDeclaration decl) {
            checkEmpty();
            name = typeCheck("name", name);
            select = typeCheck("select", select);
            @object = typeCheck("object", @object);
        }

        /// <summary>
        /// The three arguments keep the order name, select, object of the set-attribute function.
        /// </summary>
        public override Expression compile(Compilation exec, ComponentDeclaration decl)  {
            /*@NotNull*/
            Expression args = IXSLFunctionSet.getInstance().makeFunction(
                    "set-attribute", 3).makeFunctionCall(
                            name, select, @object);
            args.setRetainedStaticContext(makeRetainedStaticContext());
            return args;
        }
    }
}
