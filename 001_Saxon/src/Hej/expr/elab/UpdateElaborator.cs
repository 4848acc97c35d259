namespace Saxon.Hej.expr.elab
{
    using Saxon.Ejava.lang;

    /// <summary>Base for elaborators of updating expressions, which deliver no value and can only be evaluated for their updates.</summary>
    public abstract class UpdateElaborator : Elaborator
    {
        public abstract override UpdateEvaluator elaborateForUpdate();

        public override PullEvaluator elaborateForPull() => throw noValue();

        public override PushEvaluator elaborateForPush() => throw noValue();

        public override ItemEvaluator elaborateForItem() => throw noValue();

        private static UnsupportedOperationException noValue() => new UnsupportedOperationException("Cannot evaluate an updating expression");
    }
}
