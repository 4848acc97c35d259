namespace Saxon.Hej.trans
{
    /// <summary>The streamability category declared for a stylesheet function (xsl:function/@streamability, XSLT 3.0 19.8.5).</summary>
    public enum FunctionStreamability
    {
        UNCLASSIFIED,
        ABSORBING,
        INSPECTION,
        FILTER,
        SHALLOW_DESCENT,
        DEEP_DESCENT,
        ASCENT
    }

    /// <summary>Operations on <see cref="FunctionStreamability"/> values.</summary>
    public static class FunctionStreamabilityHelper
    {
        /// <summary>True for every category except unclassified: the first argument of such a function may be streamed.</summary>
        public static bool isStreaming(FunctionStreamability f) => f != FunctionStreamability.UNCLASSIFIED;
    }
}
