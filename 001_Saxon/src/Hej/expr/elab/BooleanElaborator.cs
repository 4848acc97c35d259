namespace Saxon.Hej.expr.elab
{
    using Saxon.Hej.value;

    /// <summary>Base for elaborators of boolean-valued expressions: the other evaluators wrap the boolean as an xs:boolean item.</summary>
    public abstract class BooleanElaborator : ItemElaborator
    {
        public abstract override BooleanEvaluator elaborateForBoolean();

        public override ItemEvaluator elaborateForItem()
        {
            BooleanEvaluator eval = elaborateForBoolean();
            return context => BooleanValue.get(eval(context));
        }
    }
}
