/*
 * Compiles the ixsl:set-property element into a call on the IXSL set-property function.
 * prepareAttributes turns the name, select, object and convert-value attributes into expressions,
 * defaults object to a window() call, and reports a missing name or select. validate type-checks
 * each expression and requires the element to have no content. compile emits a four-argument call
 * from the JS3 function set when convert-value was given and the target edition is JS3; otherwise
 * it emits the three-argument call from the standard set.
 */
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
    /// Implements the XSLT 3.0 extension instruction ixsl:set-property
    /// <p>The syntax is:</p>
    /// <code>
    /// &lt;ixsl:set-property name="property" select="value"/&gt;
    /// </code>
    /// <p>or:</p>
    /// <code>
    /// &lt;ixsl:set-property name="property"&gt;
    ///    construction of new value;
    /// &lt;/ixsl:set-property&gt;
    /// </code>
    /// </summary>
    public class IXSLSetProperty : StyleElement
    {
        /*@Nullable*/
        private Expression name;
        /*@Nullable*/
        private Expression select;
        /*@Nullable*/
        private Expression @object;
        /*@Nullable*/
        private Expression convert;
        /// <summary>
        /// Records that convert-value appeared at all, whatever its value, because only its
        /// presence decides whether compile needs the JS3 edition.
        /// </summary>
        private bool convertAttSupplied;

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
                string value = at.getValue();
                switch (f) {
                    case "name": {
                        // The name is trimmed and then parsed as an attribute value template, so
                        // name=" {$p} " evaluates the same as name="{$p}".
                        String expression = Whitespace.trim(value);
                        name = makeAttributeValueTemplate(expression, at);
                        break;
                    }
                    case "select": {
                        String expression = value;
                        select = makeExpression(expression, at);
                        break;
                    }
                    case "object": {
                        String expression = value;
                        @object = makeExpression(expression, at);
                        break;
                    }
                    // The boolean is resolved now and stored as a literal true() or false()
                    // expression, so the value passed to the function is fixed at compile time.
                    // For example, convert-value="yes" gives true().
                    case "convert-value":
                        if (processBooleanAttribute("convert-value", value)) {
                            convert = makeExpression("true()", at);
                        } else {
                            convert = makeExpression("false()", at);
                        }

                        convertAttSupplied = true;
                        break;
                    default:
                        checkUnknownAttribute(nodeName);
                        break;
                }
            }

            // Without an object attribute, the property is set on the result of the IXSL window()
            // function. A failure to build that call is reported as a compile error for this
            // element.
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

            if (select == null) {
                reportAbsence("select");
            }
        }

        public override void validate(ComponentDeclaration decl) {
            // mayContainSequenceConstructor returns false, so any content is rejected here and the
            // value can come only from select.
            checkEmpty();
            name = typeCheck("name", name);
            select = typeCheck("select", select);
            @object = typeCheck("object", @object);
            // convert stays null when the attribute was absent; it is passed on only when
            // convertAttSupplied is set.
            convert = typeCheck("convert-value", convert);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)  {
            if (convertAttSupplied) {
                // For any other target edition, convert-value is reported as an error. If
                // compileError returns, the convert expression is dropped and the three-argument
                // form below is built instead.
                if (!"JS3".Equals(exec.getCompilerInfo().getTargetEdition())) {
                    compileError("ixsl:set-property/@convert-value is available only if the target edition is JS3");
                } else {
                    /*@NotNull*/
                    Expression args = IXSL3FunctionSet.getInstance().makeFunction(
                        "set-property", 4).makeFunctionCall(
                        name, select, @object, convert);
                    args.setRetainedStaticContext(makeRetainedStaticContext());
                    return args;
                }
            }
            /*@NotNull*/
            Expression arg = IXSLFunctionSet.getInstance().makeFunction(
                    "set-property", 3).makeFunctionCall(
                    name, select, @object);
            arg.setRetainedStaticContext(makeRetainedStaticContext());
            return arg;
        }
    }
}
