namespace Saxon.Eej.expr
{
    /// <summary>
    /// Classification of possible types of updating expression
    /// </summary>
    public enum UpdateTarget
    {
        /**
         * May update maps
         */
        MAP,
        /**
         * May update arrays
         */
        ARRAY,
        /// <summary>
        /// The target kind could not be determined.
        /// </summary>
        UNKNOWN
    }
}
