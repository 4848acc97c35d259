using Saxon.Ejava.lang;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.update
{
    /// <summary>
    /// A basic updating expression (non-vacuous). This is an expression that accepts a set of updating
    /// expressions as operands. Basic updating expressions do not override the copy() method:
    /// it is aggregating expressions like (E1, E2, ..., En) that can do this.
    /// </summary>
    public abstract class BasicUpdatingExpression : Expression
    {
        /// <summary>
        /// Base for update primitives; they only add actions to a pending update list and cannot be
        /// evaluated for a value.
        /// </summary>
        public override bool isUpdatingExpression()
        {
            return true;
        }

        protected internal override int computeCardinality()
        {
            // Updating expressions always yield an empty sequence.
            return StaticProperty.EMPTY;
        }


        public override ItemType getItemType()
        {
            return AnyItemType.getInstance();
        }


        public override int getImplementationMethod()
        {
            return Expression.UPDATE_METHOD;
        }

        /// <summary>
        /// All direct evaluation paths throw; these expressions are run only through
        /// elaborateForUpdate.
        /// </summary>
        public override Item evaluateItem(XPathContext context)
        {
            throw new UnsupportedOperationException("Cannot evaluate an updating expression");
        }

        public override SequenceIterator iterate(XPathContext context)
        {
            throw new UnsupportedOperationException("Cannot evaluate an updating expression");
        }

        public override void process(Saxon.Hej.@event.Outputter output, XPathContext context)
        {
            throw new UnsupportedOperationException("Cannot evaluate an updating expression");
        }

        public override Saxon.Hej.expr.elab.Elaborator getElaborator()
        {
            throw new UnsupportedOperationException("Cannot evaluate an updating expression");
        }
        
    }
}
