namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>fn:dateTime($date, $time): the dateTime of that date and time, taking the timezone either has (FORG0008 if they differ).</summary>
    public class DateTimeConstructor : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            // If either argument is empty, the result is the empty sequence.
            if (!(arguments[0].head() is DateValue date) || !(arguments[1].head() is TimeValue time))
            {
                return EmptySequence.getInstance();
            }
            // When only one side has a timezone, the other side's lack of one is not an error.
            if (date.hasTimezone() && time.hasTimezone() && date.getTimezoneInMinutes() != time.getTimezoneInMinutes())
            {
                throw new XPathException("The date and time given to fn:dateTime have different timezones", "FORG0008", context);
            }
            // The date's timezone is used if it has one, otherwise the time's. If neither has a
            // timezone, the result has none.
            return new DateTimeValue(date.getYear(), date.getMonth(), date.getDay(), time.getHour(), time.getMinute(), time.getSecond(),
                time.getNanosecond(), date.hasTimezone() ? date.getTimezoneInMinutes() : time.getTimezoneInMinutes());
        }
    }
}
