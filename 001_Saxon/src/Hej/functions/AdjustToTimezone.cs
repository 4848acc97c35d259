namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// fn:adjust-dateTime-to-timezone, fn:adjust-date-to-timezone and fn:adjust-time-to-timezone:
    /// the value moved to the given timezone (by default the implicit one); a value without a timezone
    /// is given it, and an empty timezone removes the value's timezone.
    /// </summary>
    public class AdjustToTimezone : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            if (!(arguments[0].head() is CalendarValue value))
            {
                return EmptySequence.getInstance();
            }
            int tz = context.getImplicitTimezone();
            if (arguments.Length > 1)
            {
                DurationValue d = (DurationValue)arguments[1].head();
                tz = d == null ? CalendarValue.NO_TIMEZONE : (int)(d.getDays() * 1440 + d.getHours() * 60 + d.getMinutes());
                if (d != null && (d.getSeconds() != 0 || d.getNanoseconds() != 0 || tz < -14 * 60 || tz > 14 * 60))
                {
                    throw new XPathException("Timezone " + d.getStringValue() + " must be a whole number of minutes between -PT14H and PT14H", "FODT0003", context);
                }
            }
            return value.adjustTimezone(tz);
        }
    }
}
