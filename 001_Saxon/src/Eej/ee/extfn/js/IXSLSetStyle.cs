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
    /// Implements the XSLT 3.0 extension instruction ixsl:set-style
    /// <p>The syntax is:</p>
    /// <code>
    /// &lt;ixsl:set-style name="property" select="value"/&gt;
    /// </code>
    /// </summary>
    public class IXSLSetStyle : StyleElement {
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
        /// Content is not allowed; checkEmpty in validate enforces this.
        /// </summary>
        protected internal override bool mayContainSequenceConstructor() {
            return false;
        }

        /// <summary>
        /// Process the attributes
        /// </summary>
        protected internal override void prepareAttributes() {
            foreach (AttributeInfo a in attributes()) {
                NodeName attName = a.getNodeName();
                string vf = attName.getDisplayName();
                string value = a.getValue();
                switch (vf) {
                    case "name":
                        // The style name is trimmed before it is compiled as an attribute value
                        // template.
                        name = makeAttributeValueTemplate(Whitespace.trim(value), a);
                        break;
                    case "select":
                        select = makeExpression(value, a);
                        break;
                    case "object":
                        @object = makeExpression(value, a);
                        break;
                    default:
                        checkUnknownAttribute(attName);
                        break;
                }
            }

            // With no object attribute, the style is set on the context item, as in
            // ixsl:set-attribute.
            if (@object == null) {
                    @object = makeExpression(".", null);
            }

            if (name == null) {
                reportAbsence("name");
            }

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
        /// The arguments keep the order name, select, object of the set-style function.
        /// </summary>
        public override Expression compile(Compilation exec, ComponentDeclaration decl)  {
            /*@NotNull*/
            Expression args = IXSLFunctionSet.getInstance().makeFunction(
                    "set-style", 3).makeFunctionCall(name, select, @object);
            args.setRetainedStaticContext(makeRetainedStaticContext());
            return args;
        }
    }
}
