using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.elab;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Ejava.lang;
using Saxon.Ejava.util.function;
using System.Collections.Generic;

namespace Saxon.Eej.xsltextn.instruct
{
    /**
     * An instruction (saxon:assign) that assigns a new value to a global variable.
     */

    public class Assign : Instruction, BindingReference
    {
        /// <summary>
        /// The NAVIGATE role lets the select value be read without being copied.
        /// </summary>
        private readonly Operand selectOp;
        private GlobalVariable binding;

        public Assign(Expression select)
        {
            selectOp = new Operand(this, select, OperandRole.NAVIGATE);
        }

        public void setStaticType(SequenceType type, GroundedValue constantValue, int properties)
        {

        }

        public void setSelectExpr(Expression select)
        {
            selectOp.setChildExpression(select);
        }

        public Expression getSelectExpr()
        {
            return selectOp.getChildExpression();
        }

        /*@NotNull*/

        public override IEnumerable<Operand> operands()
        {
            return selectOp;
        }

        /**
         * Fix up this instruction to refer directly to the Binding object that
         * represents the variable (as distinct from merely matching by name).
         */

        public void fixup(/*@NotNull*/ Binding binding)
        {
            this.binding = (GlobalVariable)binding;
        }

        /// <summary>
        /// The binding must be fixed up before type checking, because it is dereferenced here
        /// without a null check.
        /// </summary>
        public override Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            typeCheckChildren(visitor, contextInfo);
            if (binding.getRequiredType() != null)
            {
                // Apply function conversion rules
                TypeChecker tc = visitor.getConfiguration().getTypeChecker(false);
                Supplier<RoleDiagnostic> roleSupplier = () =>
                    new RoleDiagnostic(3, binding.getObjectName().getDisplayName(), 0);
                // The new value is converted to the variable's declared type, with the same
                // function conversion rules as the variable's own initialiser.
                selectOp.setChildExpression(tc.staticTypeCheck(getSelectExpr(), binding.getRequiredType(), roleSupplier, visitor));
            }

            return this;
        }

        /**
         * Compute the dependencies of this instruction.
         *
         * @return the intrinsic dependencies of this instruction
         */
        public override int getIntrinsicDependencies()
        {
            // This dependency flag stops the optimiser from moving or removing the instruction, so
            // that the assignment happens where it is written.
            return 33554432;
        }

        /**
         * Copy an expression. This makes a deep copy.
         *
         * @return the copy of the original expression
         * @param rebindings variables that need to be re-bound
         */

        /*@NotNull*/
        public override Expression copy(RebindingMap rebindings)
        {
            var exp = new Assign(getSelectExpr().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, exp);
            // The copy shares the same binding; it is not remapped through rebindings.
            exp.binding = binding;
            return exp;
        }

        /**
         * Get the name of this instruction.
         *
         * @return the instruction name code
         */

        public override int getInstructionNameCode()
        {
            return 257;
        }

        /*@NotNull*/

        public override void export(ExpressionPresenter @out)
        {
            // Exporting for the JavaScript target fails at export time rather than producing a
            // stylesheet that cannot run.
            if ("JS".Equals(@out.getOptions().target)) {
                throw new XPathException("Export failure: SaxonJS does not implement saxon:assign", "SXJS0001");
            }
            @out.startElement("assign", this);
            @out.emitAttribute("name", binding.getVariableQName());
            getSelectExpr().export(@out);
            @out.endElement();
        }

        /*@NotNull*/
        public override Elaborator getElaborator()
        {
            return new AssignElaborator();
        }

        /**
         * Elaborator for saxon:assign instructions
         */
        private class AssignElaborator : PushElaborator
        {
            public override PushEvaluator elaborateForPush()
            {
                Assign expr = (Assign)getExpression();
                if (expr.binding == null)
                {
                    throw new IllegalStateException("saxon:assign binding has not been fixed up");
                }
                // The select value is evaluated eagerly and materialised, so the stored value does
                // not depend on the context of the assignment.
                SequenceEvaluator select = expr.getSelectExpr().makeElaborator().eagerly();

                return (output, context) => {
                    GroundedValue val = select.evaluate(context).materialize();
                    context.getController().getBindery(expr.getPackageData()).setGlobalVariable(expr.binding,
                                                                                                val);
                    return null;
                };
            }
        }
    }
}
