namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// fn:zero-or-one, fn:one-or-more and fn:exactly-one: the argument unchanged if it has the
    /// required cardinality, otherwise a dynamic error (FORG0003, FORG0004, FORG0005).
    /// </summary>
    public abstract class TreatFn : SystemFunction
    {
        /// <summary>The cardinality the argument must have (StaticProperty).</summary>
        public abstract int getRequiredCardinality();

        protected abstract string getErrorCode();

        /// <summary>The role of the argument in messages, carrying this function's error code.</summary>
        public RoleDiagnostic makeRoleDiagnostic()
        {
            return new RoleDiagnostic(RoleDiagnostic.FUNCTION, getFunctionName().getDisplayName(), 0, getErrorCode());
        }

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            GroundedValue value = arguments[0].materialize();
            int count = value.getLength();
            int card = getRequiredCardinality();
            if (count == 0 && !Cardinality.allowsZero(card) || count > 1 && !Cardinality.allowsMany(card))
            {
                throw new XPathException((count == 0 ? "An empty sequence" : "A sequence of more than one item") +
                    " is not allowed as the " + makeRoleDiagnostic().getMessage(), getErrorCode(), context);
            }
            return value;
        }

        public override string getStreamerName() => "TreatFn";

        /// <summary>fn:zero-or-one.</summary>
        public class ZeroOrOne : TreatFn
        {
            public override int getRequiredCardinality() => StaticProperty.ALLOWS_ZERO_OR_ONE;

            protected override string getErrorCode() => "FORG0003";
        }

        /// <summary>fn:one-or-more.</summary>
        public class OneOrMore : TreatFn
        {
            public override int getRequiredCardinality() => StaticProperty.ALLOWS_ONE_OR_MORE;

            protected override string getErrorCode() => "FORG0004";
        }

        /// <summary>fn:exactly-one.</summary>
        public class ExactlyOne : TreatFn
        {
            public override int getRequiredCardinality() => StaticProperty.EXACTLY_ONE;

            protected override string getErrorCode() => "FORG0005";
        }
    }
}
