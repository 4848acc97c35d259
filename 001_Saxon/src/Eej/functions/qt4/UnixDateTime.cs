/*
 * Converts a count of milliseconds since the Unix epoch into an xs:dateTimeStamp with a UTC
 * timezone.
 */
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4
{
    /// <summary>Implement the fn:unix-dateTime() function</summary>
    public class UnixDateTime : SystemFunction
    {
        /// <exception cref="XPathException"/>
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            long millis = 0;
            // With no argument, or an empty one, the count stays 0 and the epoch itself is
            // returned. 86400000 gives a time one day later, and negative counts go before the
            // epoch.
            if (arguments.Length != 0)
            {
                IntegerValue arg = (IntegerValue)arguments[0].head();
                if (arg != null)
                {
                    millis = arg.longValue();
                }
            }

            return DateTimeValue.EPOCH.add(DayTimeDurationValue.fromMilliseconds(millis))
                .adjustToUTC(0)
                .withMetadata(BuiltInAtomicType.DATE_TIME_STAMP);
        }
    }
}
