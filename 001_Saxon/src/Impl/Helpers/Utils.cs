using System;

namespace Saxon.Impl.Helpers
{
    /**
     * Miscellaneous utilities.
     */

    public class Utils {

        public static int unsignedRightShift(int i, int shift) {
            // Casting to uint makes the shift fill with zeros instead of copying the sign bit.
            // Example: -8 shifted by 1 gives 2147483644, not -4.
            return ((int)(((uint)i) >> shift));
        }

        public static int RotateRight(int i, int distance) {
            // C# masks an int shift count to its low five bits, so a left shift by -distance
            // equals a left shift by 32 - distance. Example: distance 8 shifts right by 8 and left
            // by 24. Distance 0 gives i | i, which is i.
            return unsignedRightShift(i,distance) | (i << -distance);
        }
        public static long unsignedRightShift(long i, int shift) {
            return (long) (((ulong)i) >> shift);
        }

        public static string intToHexString(int i) {
            // Negative values print as their two's-complement bits: -1 gives "ffffffff".
            return i.ToString("x");
        }

        public static string longToHexString(long i) {
            return i.ToString("x");
        }

        public static int ParseInt(string input) {
            if (input.StartsWith("0x"))
            {
                throw new Ejava.lang.NumberFormatException("Leading 0x not allowed in number");
            }
            // int.TryParse uses the current culture and the integer number style, so surrounding
            // whitespace and a leading sign are accepted. Any failure, overflow included, becomes
            // NumberFormatException.
            return int.TryParse(input, out int result) ? result : throw new Ejava.lang.NumberFormatException("Invalid integer '" + input + "'");
        }

        public static int ParseInt(string input, int radix) {
            // Convert.ToInt32 with radix 16 would accept a "0x" prefix, so a lowercase "0x" is
            // rejected here for every radix.
            if (input.StartsWith("0x")) {
                throw new Ejava.lang.NumberFormatException("Leading 0x not allowed in number");
            }
            switch (radix) {
                case 2:
                case 8:
                case 10:
                case 16: {
                        try {
                            // For radix 2, 8 and 16 the digits are read as a 32-bit
                            // two's-complement pattern, so "FFFFFFFF" in radix 16 gives -1 rather
                            // than an overflow. More digits than fit in 32 bits raise
                            // OverflowException.
                            return Convert.ToInt32(input, radix);
                        } catch (Exception e) {
                            // ArgumentException also covers its subclasses. Any other exception
                            // type passes through unchanged.
                            if (e is FormatException || e is ArgumentException || e is OverflowException) {
                                throw new Ejava.lang.NumberFormatException(e.Message);
                            } else {
                                throw;
                            }
                        }
                    }

                default:
                    throw new NotSupportedException("Unsupported number radix " + radix);
            }
        }

        /*
        Round a double value
        */
        public static double roundDouble(double value)
        {
            //Handling of NaN. infinity and zero copied from Java 8 Math.rint
            if (Double.IsNaN(value) || Double.IsInfinity(value) || value == 0.0)
            {
                // NaN, both infinities and both signed zeros come back unchanged.
                return value;
            }
            else if (value > 0)
            {
                return Math.Round(value, MidpointRounding.AwayFromZero);
                // For positive values, halfway cases are rounded upwards.
            }
            else if (value >= -0.5)
            {
                // Values from -0.5 up to zero round to zero but keep the sign: -0.4 and -0.5 both
                // give -0.0.
                return -0.0;
            }
            else
            {
                // Values below -0.5 come here. The midpoint mode sends halves toward positive
                // infinity, so -2.5 becomes -2 and -2.6 becomes -3. Together with the positive
                // branch, every half rounds upward: 2.5 gives 3 and -2.5 gives -2.
                return (double)Singulink.Numerics.BigDecimal.Round(Singulink.Numerics.BigDecimal.FromDouble(value, Singulink.Numerics.FloatConversion.Truncate), 0, Singulink.Numerics.RoundingMode.MidpointToPositiveInfinity);
            }

        }

        public static double bytesToDouble(byte[] bytes, int start, bool bigendian)
        {
            // The bytes need reversing only when the requested order differs from the machine's
            // order. The reversal works on a copy, so the caller's array is left as it was.
            // Requires start + 8 <= bytes.Length.
            if (bigendian == BitConverter.IsLittleEndian )
            {
                byte[] copy = new byte[8];
                Array.Copy(bytes,start,copy,0,8);
                Array.Reverse(copy);
                return BitConverter.ToDouble(copy);
            }
            return BitConverter.ToDouble(bytes, start);
        }

        public static float bytesToFloat(byte[] bytes, int start, bool bigendian)
        {
            // Same rule as bytesToDouble, with four bytes: requires start + 4 <= bytes.Length.
            if (bigendian == BitConverter.IsLittleEndian)
            {
                byte[] copy = new byte[4];
                Array.Copy(bytes,start,copy,0,4);
                Array.Reverse(copy);
                return BitConverter.ToSingle(copy);
            }
            return BitConverter.ToSingle(bytes, start);

        }

        public static double ParseDouble(string str) {
            try {
                // The invariant culture fixes "." as the decimal point whatever the thread
                // culture. The default style also accepts thousands separators, so "1,000" parses
                // as 1000. Only FormatException is mapped to NumberFormatException.
                return double.Parse(str, System.Globalization.CultureInfo.InvariantCulture);
            } catch (FormatException err) {
                throw new Ejava.lang.NumberFormatException(err.Message);
            }
        }
    }
}
