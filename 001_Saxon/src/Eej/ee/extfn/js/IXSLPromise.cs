using System.Collections.Generic;

using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.s9api;
using Saxon.Hej.style;
using Saxon.Hej.trace;
using static Saxon.Hej.expr.Expression;
using Expression = Saxon.Hej.expr.Expression;

namespace Saxon.Eej.ee.extfn.js;

/// <summary>
/// Implements the ixsl:promise instruction. This instruction constructs and returns a JavaScript promise,
/// which may involve transforming another document. There's no virtual DOM version of this instruction in JavaScript:
/// it's just the standard JavaScript Promise constructor with a different name.
/// </summary>

public class IXSLPromise : StyleElement {
    /// <summary>
    /// Only select is required; on-completion and on-failure stay null when their attributes are
    /// absent.
    /// </summary>
    private Expression select;
    private Expression onCompletion;
    private Expression onFailure;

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

            // Attributes are matched by display name, so a prefixed attribute with the same local
            // name goes to checkUnknownAttribute.
            switch (nc.getDisplayName()) {
                case "select":
                    var select1 = att.getValue();
                    select = makeExpression(select1, att);
                    break;
                case "on-completion":
                    var onCompletion1 = att.getValue();
                    onCompletion = makeExpression(onCompletion1, att);
                    break;
                case "on-failure":
                    var onFailure1 = att.getValue();
                    onFailure = makeExpression(onFailure1, att);
                    break;
                default:
                    checkUnknownAttribute(nc);
                    break;
            }
        }

        // A missing select is reported here; compile would otherwise pass a null select to
        // PromiseInstr, whose constructor assumes it exists.
        if (select == null) {
            reportAbsence("select");
        }
    }

    /**
     * Perform validation.
     *
     * @param decl The style declaration
     * @throws XPathException if there is a static error
     */


    public override void validate(ComponentDeclaration decl) {
        // checkEmpty enforces the content rule from mayContainSequenceConstructor: no content is
        // allowed, only attributes.
        checkEmpty();
        select = typeCheck("select", select);
        onCompletion = typeCheck("on-completion", onCompletion);
        onFailure = typeCheck("on-failure", onFailure);
    }

    /// <summary>
    /// Compile the instruction
    /// </summary>
    /// <param name="exec">the executable</param>
    /// <param name="decl">the enclosing declaration</param>
    /// <returns>the generated instruction</returns>
    /// <exception cref="XPathException">if compile failed</exception>
    public override Expression compile(Saxon.Hej.style.Compilation exec, ComponentDeclaration decl) {
        // compileError reports the error; the instruction is still built afterwards, so further
        // checks can run.
        if (!"JS3".Equals(exec.getCompilerInfo().getTargetEdition())) {
            compileError("ixsl:promise is available only if the target edition is JS3");
        }
        return new PromiseInstr(select, onCompletion, onFailure);
    }

    /// <summary>
    /// Compiled code to implement the ixsl:promise instruction. The only information needed
    /// is where to find callback functions that will evaluate asynchronously.
    /// </summary>
    private class PromiseInstr : Instruction {

        private readonly Operand selectOp;
        private readonly Operand onCompletionOp;
        private readonly Operand onFailureOp;

        /// <summary>
        /// Construct a PromiseInstr
        /// </summary>
        /// <param name="select">the select expression</param>
        /// <param name="onCompletion">the on-completion expression</param>
        /// <param name="onFailure">the on-failure expression</param>

        public PromiseInstr(Expression select, Expression onCompletion, Expression onFailure) {
            // All three operands take the SINGLE_ATOMIC role. Optional callbacks get no operand,
            // which is why the getters and export check for null.
            selectOp = new Operand(this, select, OperandRole.SINGLE_ATOMIC);
            if (onCompletion != null) {
                onCompletionOp = new Operand(this, onCompletion, OperandRole.SINGLE_ATOMIC);
            }
            if (onFailure != null) {
                onFailureOp = new Operand(this, onFailure, OperandRole.SINGLE_ATOMIC);
            }
        }

        /// <summary>
        /// Get the select expression. 
        /// </summary>
        /// <returns></returns>

        public Expression getSelect() => selectOp.getChildExpression();

        /// <summary>
        /// Get the on-completion expression.
        /// </summary>
        /// <returns></returns>

        public Expression getOnCompletion() => onCompletionOp?.getChildExpression();

        /// <summary>
        /// Get the on-failure expression.
        /// </summary>
        /// <returns></returns>

        public Expression getOnFailure() => onFailureOp?.getChildExpression();

        /// <summary>
        /// Get the implementation method.
        /// </summary>
        /// <returns>the implementation method flags</returns>

        public override int getImplementationMethod() => PROCESS_METHOD;

        /// <summary>
        /// Get the children of this expression instruction.
        /// </summary>
        /// <returns></returns>

        public override IEnumerable<Operand> operands() => operandSparseList(selectOp, onCompletionOp, onFailureOp);

        /// <summary>Get the name of this kind of expression.</summary>
        /// <returns>the expression name "schedule"</returns>        

        public override string getExpressionName() => "schedule";

        /// <summary>
        /// Copy this PromiseInstr
        /// </summary>
        /// <param name="rm">object that keeps track of variable bindings.</param>
        /// <returns>the promise as copied</returns>

        public override Expression copy(RebindingMap rm) {
            // copy handles null, so missing callbacks stay missing in the copy.
            var promise = new PromiseInstr(copy(getSelect(), rm), copy(getOnCompletion(), rm), copy(getOnFailure(), rm));
            ExpressionTool.copyLocationInfo(this, promise);
            return promise;
        }

        /// <summary>
        /// Get a representation of this instruction for diagnostics
        /// </summary>
        /// <returns>"promise"</returns>

        public override string ToString() => "promise";

        /// <summary>
        /// Copy an expression, if present.
        /// </summary>
        /// <param name="exp">an expression, or null</param>
        /// <param name="rebindings">variable bindings that need to be changed</param>
        /// <returns>the copied expression, or null if the supplied expression is null</returns>
        /*@Nullable*/
        private Expression copy(Expression exp, RebindingMap rebindings) => exp?.copy(rebindings);

        /// <summary>
        /// Produce a representation of this instruction for use in stylesheet export
        /// </summary>
        /// <param name="out">the expression presenter used to display the structure</param>

        public override void export(ExpressionPresenter @out) {
            // The element name "schedule" matches getExpressionName, and export readers use it to
            // recognise this instruction.
            @out.startElement("schedule", this);
            @out.setChildRole("select");
            selectOp.getChildExpression().export(@out);
            if (onCompletionOp != null) {
                @out.setChildRole("on-completion");
                onCompletionOp.getChildExpression().export(@out);
            }
            if (onFailureOp != null) {
                @out.setChildRole("on-failure");
                onFailureOp.getChildExpression().export(@out);
            }
            @out.endElement();
        }
    }
}
