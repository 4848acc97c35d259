// Stand-in for the Singulink.Numerics package, which no registry serves here: how
// BigDecimal.Round and BigDecimal.Divide settle the digits they drop.
namespace Singulink.Numerics
{
    /// <summary>How a value is rounded when digits are dropped.</summary>
    public enum RoundingMode
    {
        /// <summary>Drop the digits (truncate).</summary>
        ToZero,
        /// <summary>Round any dropped non-zero digits away from zero.</summary>
        AwayFromZero,
        /// <summary>Round toward negative infinity (floor).</summary>
        ToNegativeInfinity,
        /// <summary>Round toward positive infinity (ceiling).</summary>
        ToPositiveInfinity,
        /// <summary>Nearest; a half goes to the even neighbour.</summary>
        MidpointToEven,
        /// <summary>Nearest; a half goes away from zero.</summary>
        MidpointAwayFromZero,
        /// <summary>Nearest; a half goes toward zero.</summary>
        MidpointToZero,
        /// <summary>Nearest; a half goes toward positive infinity.</summary>
        MidpointToPositiveInfinity,
        /// <summary>Nearest; a half goes toward negative infinity.</summary>
        MidpointToNegativeInfinity,
    }
}
