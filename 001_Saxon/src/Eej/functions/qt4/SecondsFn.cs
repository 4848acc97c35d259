using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Singulink.Numerics;

namespace Saxon.Eej.functions.qt4;

/// <summary>fn:seconds: the xs:dayTimeDuration of a number of seconds, exact to the nanosecond.</summary>
public class SecondsFn : SystemFunction {
    public override Sequence call(XPathContext context, Sequence[] arguments) {
        var value = (NumericValue)arguments[0].head();
        if (value == null) {
            return EmptySequence.INSTANCE;
        }
        BigDecimal d = value.getDecimalValue();
        // The sign is handled separately, so that whole seconds and nanoseconds are both
        // non-negative.
        BigDecimal abs = d.Sign < 0 ? -d : d;
        BigDecimal whole = BigDecimal.Round(abs, 0, RoundingMode.ToZero);
        // Digits beyond the ninth decimal place are dropped, not rounded. For example,
        // 1.0000000019 gives 1 s and 1 ns.
        int nanos = (int)(System.Numerics.BigInteger)BigDecimal.Round((abs - whole) * BigDecimal.Pow10(9), 0, RoundingMode.ToZero);
        try {
            // A whole-second count beyond the long range raises OverflowException, which is
            // reported as FODT0002.
            return new DayTimeDurationValue(d.Sign < 0, checked((long)(System.Numerics.BigInteger)whole), nanos);
        } catch (System.OverflowException) {
            throw new XPathException("Duration of " + value.getStringValue() + " seconds is too large", "FODT0002", context);
        }
    }
}
