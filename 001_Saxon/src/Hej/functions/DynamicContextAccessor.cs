namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>
    /// The functions that read the dynamic context's current date-time (fixed for the whole
    /// execution) and implicit timezone.
    /// </summary>
    public abstract class DynamicContextAccessor : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            return evaluate(context.getCurrentDateTime());
        }

        protected abstract AtomicValue evaluate(DateTimeValue now);

        /// <summary>fn:current-dateTime, an xs:dateTimeStamp.</summary>
        public class CurrentDateTime : DynamicContextAccessor
        {
            protected override AtomicValue evaluate(DateTimeValue now) => now.copyAsSubType(type.BuiltInAtomicType.DATE_TIME_STAMP);
        }

        /// <summary>fn:current-date.</summary>
        public class CurrentDate : DynamicContextAccessor
        {
            protected override AtomicValue evaluate(DateTimeValue now) => now.toDate();
        }

        /// <summary>fn:current-time.</summary>
        public class CurrentTime : DynamicContextAccessor
        {
            protected override AtomicValue evaluate(DateTimeValue now) => now.toTime();
        }

        /// <summary>fn:implicit-timezone: the timezone of the current date-time.</summary>
        public class ImplicitTimezone : DynamicContextAccessor
        {
            protected override AtomicValue evaluate(DateTimeValue now) => AccessorFn.getComponent(now, AccessorFn.Component.TIMEZONE);
        }
    }
}
