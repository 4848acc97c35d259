using System;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Singulink.Numerics;

namespace Saxon.Eej.functions.qt4;

/// <summary>
/// fn:divide-decimals($value, $divisor, $precision): the quotient truncated towards zero to
/// $precision decimal places (default 0; negative rounds to tens, hundreds...), and the remainder
/// $value - quotient * $divisor. FOAR0001 for a zero divisor.
/// </summary>
public class DivideDecimals : SystemFunction {
    public static readonly RecordType QUOTIENT_AND_REMAINDER_RECORD = RecordType.nonExtensible(
        new RecordType.Field("quotient", SequenceType.one(BuiltInAtomicType.DECIMAL), false),
        new RecordType.Field("remainder", SequenceType.one(BuiltInAtomicType.DECIMAL), false));

    private static readonly Shape SHAPE = new Shape(new Twine8("quotient"), new Twine8("remainder"));

    public override Sequence call(XPathContext context, Sequence[] arguments) {
        BigDecimal value = ((NumericValue)arguments[0].head()).getDecimalValue();
        BigDecimal divisor = ((NumericValue)arguments[1].head()).getDecimalValue();
        // A missing or empty third argument means precision 0, giving a whole-number quotient.
        int precision = arguments.Length > 2 && arguments[2].head() is IntegerValue p ? (int)p.longValue() : 0;
        // Checked before dividing, so that a zero divisor is always reported as FOAR0001.
        if (divisor.IsZero) {
            throw new XPathException("Decimal divide by zero", "FOAR0001", context);
        }
        // Truncation is towards zero. For example, 10 / 3 at precision 2 gives quotient 3.33 and
        // remainder 10 - 9.99 = 0.01. At precision 0, -10 / 3 gives -3 and remainder -1.
        BigDecimal quotient = BigDecimal.Divide(value, divisor, precision, RoundingMode.ToZero);
        return new ShapedMap(SHAPE, toDecimal(quotient), toDecimal(value - quotient * divisor));
    }

    /// <summary>
    /// A non-negative exponent means there are no fractional digits, so the result becomes an
    /// xs:integer.
    /// </summary>
    private static DecimalValue toDecimal(BigDecimal d) =>
        d.Exponent >= 0 ? IntegerValue.makeIntegerValue((System.Numerics.BigInteger)d) : new BigDecimalValue(d);
}
