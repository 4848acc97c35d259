namespace Saxon.Hej.trans
{
    /// <summary>
    /// Error codes of the processor's own errors and warnings (those outside the W3C specifications),
    /// as local names in the standard error namespace.
    /// </summary>
    public static class SaxonErrorCode
    {
        /// <summary>Schema compilation: an element is a member of a substitution group whose head blocks that substitution.</summary>
        public const string SXSD1002 = "SXSD1002";
    }
}
