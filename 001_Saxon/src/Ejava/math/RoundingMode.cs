namespace Saxon.Ejava.math {

/**
 * Specifies a <i>rounding behavior</i> for numerical operations
 * capable of discarding precision.  Each rounding mode indicates how
 * the least significant returned digit of a rounded result is to be
 * calculated.  If fewer digits are returned than the digits needed to
 * represent the exact numerical result, the discarded digits will be
 * referred to as the <i>discarded fraction</i> regardless the digits' contribution 
 * to the value of the number.  In other words, considered as a numerical value, the
 * discarded fraction could have an absolute value greater than one. 
 *
 * <p>Each rounding mode description includes a table listing how
 * different two-digit decimal values would round to a one digit decimal
 * value under the rounding mode in question.  The result column in the
 * tables could be gotten by creating a 
 * <code>BigDecimal</code> number with the specified value, forming a
 * {@link MathContext} object with the proper settings
 * (<code>precision</code> set to <code>1</code>, and the
 * <code>roundingMode</code> set to the rounding mode in question), and
 * calling {@link BigDecimal#round round} on this number with the
 * proper <code>MathContext</code>.
 *
 * <p>This <code>enum</code> is intended to replace the integer-based
 * enumeration of rounding mode constants in {@link BigDecimal}
 * ({@link BigDecimal#ROUND_UP BigDecimal.ROUND_UP}, {@link
 * BigDecimal#ROUND_DOWN BigDecimal.ROUND_DOWN}, etc. ). */
public enum RoundingMode
{

    /**
     * Rounding mode to round away from zero.  Always increments the
     * digit prior to a nonzero discarded fraction.  Note that this
     * rounding mode never decreases the magnitude of the calculated
     * value.
     *
     * <p>Example:
     * <table summary="Sample rounding using ROUND_UP">
     * <tr valign="top"><th>Input Number</p>
     *     <th>Input rounded to one digit<br> with {@code ROUND_UP}
     * <tbody align="right">
     * <tr><th>5.5</p>  <td>6</p>
     * <tr><th>2.5</p>  <td>3</p>
     * <tr><th>1.6</p>  <td>2</p>
     * <tr><th>1.1</p>  <td>2</p>
     * <tr><th>1.0</p>  <td>1</p>
     * <tr><th>-1.0</p> <td>-1</p>
     * <tr><th>-1.1</p> <td>-2</p>
     * <tr><th>-1.6</p> <td>-2</p>
     * <tr><th>-2.5</p> <td>-3</p>
     * <tr><th>-5.5</p> <td>-6</p>
     * </table>
     */
    UP,

    /**
     * Rounding mode to round towards zero.  Never increments the digit
     * prior to a discarded fraction (i.e., truncates).  Note that this
     * rounding mode never increases the magnitude of the calculated value.
     *
     * <p>Example:
     * <table summary="Sample rounding using ROUND_DOWN">
     * <tr valign="top"><th>Input Number</p>
     *     <th>Input rounded to one digit<br> with {@code ROUND_DOWN}
     * <tbody align="right">
     * <tr><th>5.5</p>  <td>5</p>
     * <tr><th>2.5</p>  <td>2</p>
     * <tr><th>1.6</p>  <td>1</p>
     * <tr><th>1.1</p>  <td>1</p>
     * <tr><th>1.0</p>  <td>1</p>
     * <tr><th>-1.0</p> <td>-1</p>
     * <tr><th>-1.1</p> <td>-1</p>
     * <tr><th>-1.6</p> <td>-1</p>
     * <tr><th>-2.5</p> <td>-2</p>
     * <tr><th>-5.5</p> <td>-5</p>
     * </table>
     */
    DOWN,

    /**
     * Rounding mode to round towards positive infinity.  If the
     * result is positive, behaves as for {@code ROUND_UP};
     * if negative, behaves as for {@code ROUND_DOWN}.  Note that
     * this rounding mode never decreases the calculated value.
     *
     * <p>Example:
     * <table summary="Sample rounding using ROUND_CEILING">
     * <tr valign="top"><th>Input Number</p>
     *     <th>Input rounded to one digit<br> with {@code ROUND_CEILING}
     * <tbody align="right">
     * <tr><th>5.5</p>  <td>6</p>
     * <tr><th>2.5</p>  <td>3</p>
     * <tr><th>1.6</p>  <td>2</p>
     * <tr><th>1.1</p>  <td>2</p>
     * <tr><th>1.0</p>  <td>1</p>
     * <tr><th>-1.0</p> <td>-1</p>
     * <tr><th>-1.1</p> <td>-1</p>
     * <tr><th>-1.6</p> <td>-1</p>
     * <tr><th>-2.5</p> <td>-2</p>
     * <tr><th>-5.5</p> <td>-5</p>
     * </table>
     */
    CEILING,

    /**
     * Rounding mode to round towards negative infinity.  If the
     * result is positive, behave as for {@code ROUND_DOWN};
     * if negative, behave as for {@code ROUND_UP}.  Note that
     * this rounding mode never increases the calculated value.
     *
     * <p>Example:
     * <table summary="Sample rounding using ROUND_FLOOR">
     * <tr valign="top"><th>Input Number</p>
     *     <th>Input rounded to one digit<br> with {@code ROUND_FLOOR}
     * <tbody align="right">
     * <tr><th>5.5</p>  <td>5</p>
     * <tr><th>2.5</p>  <td>2</p>
     * <tr><th>1.6</p>  <td>1</p>
     * <tr><th>1.1</p>  <td>1</p>
     * <tr><th>1.0</p>  <td>1</p>
     * <tr><th>-1.0</p> <td>-1</p>
     * <tr><th>-1.1</p> <td>-2</p>
     * <tr><th>-1.6</p> <td>-2</p>
     * <tr><th>-2.5</p> <td>-3</p>
     * <tr><th>-5.5</p> <td>-6</p>
     * </table>
     */
    FLOOR,

    /**
     * Rounding mode to round towards {@literal "nearest neighbor"}
     * unless both neighbors are equidistant, in which case round up.
     * Behaves as for {@code ROUND_UP} if the discarded fraction is &ge; 0.5;
     * otherwise, behaves as for {@code ROUND_DOWN}.  Note that this is the
     * rounding mode that most of us were taught in grade school.
     *
     * <p>Example:
     * <table summary="Sample rounding using ROUND_HALF_UP">
     * <tr valign="top"><th>Input Number</p>
     *     <th>Input rounded to one digit<br> with {@code ROUND_HALF_UP}
     * <tbody align="right">
     * <tr><th>5.5</p>  <td>6</p>
     * <tr><th>2.5</p>  <td>3</p>
     * <tr><th>1.6</p>  <td>2</p>
     * <tr><th>1.1</p>  <td>1</p>
     * <tr><th>1.0</p>  <td>1</p>
     * <tr><th>-1.0</p> <td>-1</p>
     * <tr><th>-1.1</p> <td>-1</p>
     * <tr><th>-1.6</p> <td>-2</p>
     * <tr><th>-2.5</p> <td>-3</p>
     * <tr><th>-5.5</p> <td>-6</p>
     * </table>
     */
    HALF_UP,

    /**
     * Rounding mode to round towards {@literal "nearest neighbor"}
     * unless both neighbors are equidistant, in which case round
     * down.  Behaves as for {@code ROUND_UP} if the discarded
     * fraction is {@literal >} 0.5; otherwise, behaves as for
     * {@code ROUND_DOWN}.
     *
     * <p>Example:
     * <table summary="Sample rounding using ROUND_HALF_DOWN">
     * <tr valign="top"><th>Input Number</p>
     *     <th>Input rounded to one digit<br> with {@code ROUND_HALF_DOWN}
     * <tbody align="right">
     * <tr><th>5.5</p>  <td>5</p>
     * <tr><th>2.5</p>  <td>2</p>
     * <tr><th>1.6</p>  <td>2</p>
     * <tr><th>1.1</p>  <td>1</p>
     * <tr><th>1.0</p>  <td>1</p>
     * <tr><th>-1.0</p> <td>-1</p>
     * <tr><th>-1.1</p> <td>-1</p>
     * <tr><th>-1.6</p> <td>-2</p>
     * <tr><th>-2.5</p> <td>-2</p>
     * <tr><th>-5.5</p> <td>-5</p>
     * </table>
     */
    HALF_DOWN,

    /**
     * Rounding mode to round towards the {@literal "nearest neighbor"}
     * unless both neighbors are equidistant, in which case, round
     * towards the even neighbor.  Behaves as for
     * {@code ROUND_HALF_UP} if the digit to the left of the
     * discarded fraction is odd; behaves as for
     * {@code ROUND_HALF_DOWN} if it's even.  Note that this is the
     * rounding mode that statistically minimizes cumulative error when
     * applied repeatedly over a sequence of calculations.  It is
     * sometimes known as {@literal "Banker's rounding,"} and is
     * chiefly used in the USA.  This rounding mode is analogous to
     * the rounding policy used for {@code float} and {@code double}
     * arithmetic in Java. 
     *
     * <p>Example:
     * <table summary="Sample rounding using ROUND_HALF_EVEN">
     * <tr valign="top"><th>Input Number</p>
     *     <th>Input rounded to one digit<br> with {@code ROUND_HALF_EVEN}
     * <tbody align="right">
     * <tr><th>5.5</p>  <td>6</p>
     * <tr><th>2.5</p>  <td>2</p>
     * <tr><th>1.6</p>  <td>2</p>
     * <tr><th>1.1</p>  <td>1</p>
     * <tr><th>1.0</p>  <td>1</p>
     * <tr><th>-1.0</p> <td>-1</p>
     * <tr><th>-1.1</p> <td>-1</p>
     * <tr><th>-1.6</p> <td>-2</p>
     * <tr><th>-2.5</p> <td>-2</p>
     * <tr><th>-5.5</p> <td>-6</p>
     * </table>
     */
    HALF_EVEN,

    /**
     * Rounding mode to assert that the requested operation has an exact
     * result, hence no rounding is necessary.  If this rounding mode is
     * specified on an operation that yields an inexact result, an
     * <code>ArithmeticException</code> is thrown.
     * <p>Example:
     * <table summary="Sample rounding using ROUND_UNNECESSARY">
     * <tr valign="top"><th>Input Number</p>
     *     <th>Input rounded to one digit<br> with {@code ROUND_UNNECESSARY}
     * <tbody align="right">
     * <tr><th>5.5</p>  <td>throw ArithmeticException</p>
     * <tr><th>2.5</p>  <td>throw ArithmeticException</p>
     * <tr><th>1.6</p>  <td>throw ArithmeticException</p>
     * <tr><th>1.1</p>  <td>throw ArithmeticException</p>
     * <tr><th>1.0</p>  <td>1</p>
     * <tr><th>-1.0</p> <td>-1</p>
     * <tr><th>-1.1</p> <td>throw ArithmeticException</p>
     * <tr><th>-1.6</p> <td>throw ArithmeticException</p>
     * <tr><th>-2.5</p> <td>throw ArithmeticException</p>
     * <tr><th>-5.5</p> <td>throw ArithmeticException</p>
     * </table>
     */
    UNNECESSARY

}
}
