namespace Saxon.Hej.expr.instruct
{
    using Saxon.Hej.type;

    /// <summary>
    /// The base of the instructions of a stylesheet (and of expressions evaluated the same way):
    /// expressions whose natural way of evaluation is to push their result to an outputter.
    /// </summary>
    public abstract class Instruction : Expression
    {
        public override bool isInstruction() => true;

        public override int getImplementationMethod() => PROCESS_METHOD;

        /// <summary>The name code of the XSLT instruction this is (as in StandardNames), or -1 if none.</summary>
        public virtual int getInstructionNameCode() => -1;

        /// <summary>True if evaluating the instruction may create new nodes.</summary>
        public virtual bool mayCreateNewNodes() => false;

        public override ItemType getItemType() => AnyItemType.INSTANCE;

        protected internal override int computeCardinality() => StaticProperty.ALLOWS_ZERO_OR_MORE;

        protected internal override int computeSpecialProperties()
        {
            return mayCreateNewNodes() ? 0 : StaticProperty.NO_NODES_NEWLY_CREATED;
        }
    }
}
