using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Expr
{
    public class ExpressionTest
    {
        /// <summary>A wrapper whose operand is evaluated with a focus of its own, like a predicate.</summary>
        private class Wrapper : UnaryExpression
        {
            private readonly OperandRole role;

            public Wrapper(Expression b, OperandRole role) : base(b)
            {
                this.role = role;
                // The operand carries the role so that property computation sees it.
                getOperand().setOperandRole(role);
            }

            /// <summary>
            /// A null role falls back to the same focus as the parent.
            /// </summary>
            protected override OperandRole getOperandRole() => role ?? OperandRole.SAME_FOCUS_ACTION;

            /// <summary>
            /// The copy keeps the role, so it compares equal to the original.
            /// </summary>
            public override Expression copy(RebindingMap rebindings) => new Wrapper(getBaseExpression().copy(rebindings), role);
        }

        [Fact]
        public void DependenciesPassUpOnlyThroughOperandsWithTheSameFocus()
        {
            Expression same = new Wrapper(new ContextItemExpression(), OperandRole.SAME_FOCUS_ACTION);
            // A context item under a same-focus operand makes the parent focus-dependent.
            Assert.True(ExpressionTool.dependsOnFocus(same));
            Expression newFocus = new Wrapper(new ContextItemExpression(), OperandRole.FOCUS_CONTROLLED_ACTION);
            // An operand that sets its own focus hides that dependency from the parent.
            Assert.False(ExpressionTool.dependsOnFocus(newFocus));

            // Replacing the operand forgets the cached properties of the parent.
            Wrapper w = new Wrapper(Literal.makeEmptySequence(), OperandRole.SAME_FOCUS_ACTION);
            Assert.Equal(StaticProperty.EMPTY, w.getCardinality());
            Assert.False(ExpressionTool.dependsOnFocus(w));
            w.setBaseExpression(new ContextItemExpression());
            // The cardinality is recomputed for the new operand, not kept from the empty one.
            Assert.Equal(StaticProperty.EXACTLY_ONE, w.getCardinality());
            Assert.True(ExpressionTool.dependsOnFocus(w));
            // Setting the operand also links it back to its parent.
            Assert.Same(w, w.getBaseExpression().getParentExpression());
            Assert.True(w.isEqual(w.copy(new RebindingMap())));
        }

        /// <summary>An instruction-like expression that only pushes its result.</summary>
        private class Pusher : Expression
        {
            public override ItemType getItemType() => BuiltInAtomicType.STRING;

            /// <summary>
            /// Declares one or more items, matching the two that process pushes.
            /// </summary>
            protected internal override int computeCardinality() => StaticProperty.ALLOWS_ONE_OR_MORE;

            /// <summary>
            /// Only process is implemented, so iterate and evaluateItem must be derived from it.
            /// </summary>
            public override int getImplementationMethod() => PROCESS_METHOD;

            public override void process(Outputter output, XPathContext context)
            {
                output.append(new StringValue("p"));
                output.append(new StringValue("q"));
            }

            public override Expression copy(RebindingMap rebindings) => new Pusher();
        }

        [Fact]
        public void DefaultEvaluationMethodsDeriveFromTheNativeOne()
        {
            XPathContext c = new Controller(new Configuration()).newXPathContext();
            // The wrapper implements nothing itself: a singleton base is evaluated through evaluateItem.
            Wrapper w = new Wrapper(Literal.makeLiteral(new StringValue("v")), OperandRole.SAME_FOCUS_ACTION);
            Assert.Equal(Expression.EVALUATE_METHOD, w.getImplementationMethod());
            // A push-only expression is pulled by collecting what it pushes.
            Pusher p = new Pusher();
            SequenceIterator it = p.iterate(c);
            Assert.Equal("p", it.next().getStringValue());
            Assert.Equal("q", it.next().getStringValue());
            Assert.Null(it.next());
            // evaluateItem takes the first pushed item.
            Assert.Equal("p", p.evaluateItem(c).getStringValue());
            Assert.Equal(2, ExpressionTool.eagerEvaluate(p, c).getLength());

            List<string> order = new List<string>();
            // Returning false lets the walk go on: the operand is visited before its parent.
            ExpressionTool.processExpressionTree(w, null, (e, r) => { order.Add(e.getExpressionName()); return false; });
            Assert.Equal(new[] { "literal", "Wrapper" }, order);
            // Counts the wrapper and its literal.
            Assert.Equal(2, ExpressionTool.expressionSize(w));
            Assert.Same(w.getOperand(), ExpressionTool.findOperand(w, w.getBaseExpression()));
        }
    }
}
