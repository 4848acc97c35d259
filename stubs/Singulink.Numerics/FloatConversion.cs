// Stand-in for the Singulink.Numerics package, which no registry serves here: how
// BigDecimal.FromDouble turns a binary double into decimal digits.
namespace Singulink.Numerics
{
    /// <summary>How a double is converted to a BigDecimal.</summary>
    public enum FloatConversion
    {
        /// <summary>The shortest decimal that converts back to the same double (0.1 gives 0.1).</summary>
        Roundtrip,
        /// <summary>Every binary digit, so 0.1 gives 0.1000000000000000055511151231257827021181583404541015625.</summary>
        Exact,
        /// <summary>The exact value cut toward zero to 17 significant digits, all a double can tell apart.</summary>
        Truncate,
    }
}
