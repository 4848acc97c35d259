using System;
using System.Numerics;
using Saxon.Ejava.lang;
using static System.MemoryExtensions;

/// <summary>
/// A number of missing methods in the core BigInteger class.
/// </summary>
namespace Saxon.Impl.Helpers
{
    public class BigIntegerUtils
    {

        public static readonly BigInteger ZERO = ValueOf(0);
        public static readonly BigInteger TWO = ValueOf(2);

        /**
        * Return the BigInteger corresponding to a given value
        */

        public static BigInteger ValueOf(long val)
        {
            return val;
        }

        /**
         * Return the BigInteger corresponding to a given string representation of an integer
         * @param s the string representation
         * @return the corresponding BigInteger
         * @throws NumberFormatException if the string does not represent a valid integer
         */
        public static BigInteger ValueOf(String s)
        {
            try
            {
                return BigInteger.Parse(s);
            }
            catch (FormatException)
            {
                throw new NumberFormatException("Invalid integer " + s);
            }
        }

        /**
         * Return the BigInteger corresponding to a given string representation of an integer in a specified radix
         * @param s the string representation
         * @param radix the radix, for example 10 for a decimal number, 2 for a binary number
         * @return the corresponding BigInteger
         * @throws NumberFormatException if the string does not represent a valid integer
         */
        public static BigInteger ValueOf(String s, int radix)
        {
            try
            {
                if (radix == 10)
                {
                    return ValueOf(s);
                }
                else
                {
                    // Digits are 0-9 then a-z, matched case-insensitively, so radix up to 36. For
                    // example "-ff" in radix 16 gives -255.
                    BigInteger result = (BigInteger)0;
                    s = s.ToLower();
                    if (s == "")
                    {
                        throw new NumberFormatException("Cannot convert zero-length string to an integer");
                    }

                    bool negative = false;
                    if (s[0] == '-')
                    {
                        negative = true;
                        s = s.Substring(1);
                    }
                    else if (s[0] == '+')
                    {
                        s = s.Substring(1);
                    }

                    if (s == "")
                    {
                        throw new NumberFormatException("Cannot parse integer: No digits after the sign");
                    }

                    for (int i = 0; i < s.Length; i++)
                    {
                        int digit = "0123456789abcdefghijklmnopqrstuvwxyz".IndexOf(s[i]);
                        if (digit < 0 || digit >= radix)
                        {
                            char c = s[i];
                            throw new NumberFormatException("Invalid digit '" + c + '\'');
                        }

                        result = result * (BigInteger)radix + (BigInteger)digit;
                    }

                    return negative ? -result : result;
                }
            }
            catch (FormatException)
            {
                throw new NumberFormatException("Invalid integer " + s);
            }
        }

        /**
         * Calculate the quotient and remainder of two BigIntegers
         * @param numerator the dividend (for example 3 in "3 divided by 2")
         * @param denominator the divisor (for example 2 in "3 divided by 2")
         * @return a two-element array of BigIntegers, the quotient and the remainder
         */
        public static BigInteger[] DivideAndRemainder(BigInteger numerator, BigInteger denominator)
        {
            BigInteger quotient, remainder;
            // Truncating division: -7 / 2 gives quotient -3 and remainder -1. A zero denominator
            // throws DivideByZeroException.
            quotient = BigInteger.DivRem(numerator, denominator, out remainder);
            return new BigInteger[] { quotient, remainder };
        }

        /**
         * Determine the remainder when dividing one integer by another; the sign of the answer
         * is the sign of the dividend
         * @param numerator the dividend
         * @param denominator the divisor
         * @return the remainder
         */
        public static BigInteger Remainder(BigInteger numerator, BigInteger denominator)
        {
            return (numerator % denominator);
        }

        /**
         * Determine the remainder when dividing one integer by another; as with Remainder,
         * the sign of the answer is the sign of the dividend
         * @param numerator the dividend
         * @param denominator the divisor
         * @return the remainder
         */
        public static BigInteger Mod(BigInteger numerator, BigInteger denominator)
        {
            // Same as Remainder: the result takes the dividend's sign, so -7 mod 3 is -1, not 2.
            return (numerator % denominator);
        }

        public static int Signum(BigInteger value)
        {
            return value.Sign;
        }

        public static long LongValueExact(BigInteger value)
        {
            if (value <= long.MaxValue && value >= long.MinValue)
            {
                return (long)value;
            }
            else
            {
                throw new ArithmeticException("BigInteger outwith range of Int64");
            }
        }

        /// <summary>
        /// Returns long, but only values within Int32 range pass the check.
        /// </summary>
        public static long IntValueExact(BigInteger value)
        {
            if (value <= 2147483647L && value >= -2147483648L)
            {
                return (int)value;
            }
            else
            {
                throw new ArithmeticException("BigInteger outwith range of Int32");
            }
        }
        
         public static BigInteger FromBytes(byte[] bytes, int offset, int len, bool unsigned, bool bigEndian)
        {
            byte[] slice = new byte[len];

            Array.Copy(bytes, offset, slice, 0, len);
            
            // unsigned false treats the top bit of the slice as a sign: big-endian {0xFF} gives
            // -1.
            return new BigInteger(slice, unsigned, bigEndian);

        }
    }
}
