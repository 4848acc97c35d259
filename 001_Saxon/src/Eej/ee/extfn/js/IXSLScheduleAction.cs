/*
 * Compiles the ixsl:schedule-action element into a call on the IXSL schedule-action function.
 * prepareAttributes parses wait, document and http-request, and rejects an element with none of
 * them or with both document and http-request. validate type-checks them, fills in defaults for
 * wait and document, and restricts the content to at most one xsl:call-template. compile then
 * builds a three-argument call, or a four-argument one when http-request is present, and it relies
 * on the defaults that validate has set.
 */
using System;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern.nodetest;
using Saxon.Hej.str;
using Saxon.Hej.style;
using Saxon.Hej.sxpath;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using Array = System.Array;

namespace Saxon.Eej.ee.extfn.js {
    /// <summary>
    /// Implements the XSLT 3.0 extension instruction ixsl:schedule-action
    /// <p>The syntax is:</p>
    /// <code>
    /// &lt;ixsl:schedule-action wait="delay" document="uri"&gt;
    ///    &lt;xsl:call-template name="..."/&gt;
    /// &lt;/ixsl:schedule-action&gt;
    /// </code>
    /// <p>or:</p>
    /// <code>
    /// &lt;ixsl:schedule-action http-request="record"&gt;
    ///    &lt;xsl:call-template name="..."/&gt;
    /// &lt;/ixsl:schedule-action&gt;
    /// </code>
    /// </summary>
    public class IXSLScheduleAction : StyleElement {
        /*@Nullable*/
        private Expression wait;
        /*@Nullable*/
        private Expression document;
        /*@Nullable*/
        private Expression httpRequest;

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
            // Returning true lets compileSequenceConstructor in compile pick up the
            // xsl:call-template child.
            return true;
        }

        /// <summary>
        /// Process the attributes
        /// </summary>
        protected internal override void prepareAttributes() {
            AttributeMap atts = attributes();
            // foundAttribute counts every recognized attribute, while documentOrRequest counts
            // only document and http-request. An element cannot repeat an attribute, so
            // documentOrRequest reaches 2 only when both are present.
            var foundAttribute = 0;
            var documentOrRequest = 0;
            foreach (AttributeInfo at in atts) {
                NodeName nodeName = at.getNodeName();
                string f = nodeName.getDisplayName();
                if (f.Equals("wait")) {
                    wait = makeExpression(at.getValue(), at);
                    foundAttribute++;
                } else if (f.Equals("document")) {
                    // document is parsed as an attribute value template, while wait and
                    // http-request are parsed as XPath expressions.
                    document = makeAttributeValueTemplate(at.getValue(), at);
                    foundAttribute++;
                    documentOrRequest++;
                } else if (f.Equals("http-request")) {
                    httpRequest = makeExpression(at.getValue(), at);
                    foundAttribute++;
                    documentOrRequest++;
                } else {
                    checkUnknownAttribute(nodeName);
                }
            }

            if (foundAttribute == 0) {
                compileError("At least one attribute should be set on ixsl:schedule-action", "XTSE0010");
            }

            if (documentOrRequest == 2) {
                compileError(
                    "Combination of attributes set on ixsl:schedule-action is not permitted",
                    "XTSE0010");
            }
        }

        public override void validate(ComponentDeclaration decl) {
            wait = typeCheck("wait", wait);
            document = typeCheck("document", document);
            httpRequest = typeCheck("http-request", httpRequest);

            // A missing wait becomes the integer 0 and a missing document becomes the empty
            // sequence, so the function call always receives both arguments.
            if (wait == null) {
                wait = Literal.makeLiteral(Int64Value.ZERO);
            }

            if (document == null) {
                document = Literal.makeEmptySequence();
            }

            // Only the first two children are read. The first must be xsl:call-template if it is
            // present, and the existence of a second child is an error whatever its kind.
            SequenceIterator kids = iterateChildAxis(AnyGNode.TEST);
            var firstChild = (NodeInfo)kids.next();
            if (firstChild != null && !(firstChild is XSLCallTemplate)) {
                compileError("Only xsl:call-template is allowed within ixsl:schedule-action", "XTSE0010");
            }
            if (kids.next() != null) {
                compileError("Only one child permitted within ixsl:schedule-action", "XTSE0010");
            }
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)  {
            Expression body = compileSequenceConstructor(exec, decl, true);
            // An element with no content compiles to an empty-sequence body rather than null.
            if (body == null) {
                body = Literal.makeEmptySequence();
            }

            Expression args;
            // The arity chosen here is the only place httpRequest is passed on; in the
            // three-argument form only wait, document and body reach the function.
            if(httpRequest == null) {
                args = IXSLFunctionSet.getInstance().makeFunction("schedule-action", 3)
                    .makeFunctionCall(
                        wait,
                        document,
                        body
                    );
            } else {
                args = IXSLFunctionSet.getInstance().makeFunction("schedule-action", 4)
                    .makeFunctionCall(
                        wait,
                        document,
                        body,
                        httpRequest
                    );
            }

            // The built call is given this element's static context before it is returned.
            args.setRetainedStaticContext(makeRetainedStaticContext());
            return args;
        }
    }
}
