/*
 * Divides two numeric values as decimals and rounds the quotient to the scale given by the third
 * argument. An empty first or second argument gives an empty result, and arithmetic failures
 * become XPath errors.
 */
using Singulink.Numerics;
using System;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
    /// <summary>
    /// Implement the saxon:decimal-divide() function
    /// </summary>
    public class DecimalDivide: SystemFunction {

        public override Sequence call(XPathContext context, Sequence[] arguments) {
            NumericValue d1 = (NumericValue)arguments[0].head();
            NumericValue d2 = (NumericValue)arguments[1].head();
            // The check runs before the scale is read, so the third argument is never read when
            // either operand is empty.
            if (d1 == null || d2 == null) {
                return EmptySequence.INSTANCE;
            }
            int scale = (int) ((IntegerValue)arguments[2].head()).longValue();
            try {
                return divide(d1, d2, scale);
            } catch (ArithmeticException e) {
                // Division by zero raises DivideByZeroException, a subclass of
                // ArithmeticException, so it is reported here as FOAR0001.
                throw new XPathException(e.Message, "FOAR0001");
            }
        }



        private NumericValue divide(NumericValue d1, NumericValue d2, int scale) {
            // The intermediate division uses a value of at least 18 and rounds midpoints toward
            // zero. The final round(scale) then cuts the quotient to the scale asked for. For
            // example, 1 div 3 with scale 2 becomes 0.33.
            return new BigDecimalValue(BigDecimal.Divide(
                d1.getDecimalValue(),
                d2.getDecimalValue(),
                scale < 18 ? 18 : scale,
                RoundingMode.MidpointToZero)).round(scale);
        }


    }

}
