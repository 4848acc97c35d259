namespace Saxon.Eej.functions.qt4
{
    /// <summary>
    /// List of supported attribute representations for a type. The algorithm for choosing
    /// which representation to use is determined by the parameters to fn:json-to-xml
    /// and fn:xml-to-json.
    /// </summary>
    public enum JsonLayout
    {
        /// <summary>
        /// Each value names a JSON shape. The PLUS variants also allow attributes.
        /// </summary>
        EMPTY,
        EMPTY_PLUS,
        SIMPLE,
        SIMPLE_PLUS,
        LIST,
        LIST_PLUS,
        RECORD,
        SEQUENCE,
        MIXED,
        XML
    }
}
