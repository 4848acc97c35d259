namespace Saxon.Hej.expr.elab
{
    using Saxon.Hej.@event;
    using Saxon.Hej.om;

    /// <summary>Base for elaborators of expressions evaluated naturally in push mode: pull and item evaluation collect the pushed result.</summary>
    public abstract class PushElaborator : Elaborator
    {
        public override PullEvaluator elaborateForPull()
        {
            PushEvaluator push = elaborateForPush();
            // The whole result is built by the push evaluator before the first item can be pulled.
            return context => collect(push, context).getSequence().iterate();
        }

        public override ItemEvaluator elaborateForItem()
        {
            PushEvaluator push = elaborateForPush();
            return context => collect(push, context).getFirstItem();
        }

        private static SequenceCollector collect(PushEvaluator push, XPathContext context)
        {
            SequenceCollector seq = new SequenceCollector(context.getController().makePipelineConfiguration());
            // Nodes built while collecting use the controller's tree model.
            seq.setTreeModel(context.getController().getModel());
            ComplexContentOutputter output = new ComplexContentOutputter(seq);
            output.open();
            // Any tail call returned by the push evaluator is run here, so the output is complete
            // before it is closed.
            Expression.dispatchTailCall(push(output, context));
            output.close();
            return seq;
        }
    }
}
