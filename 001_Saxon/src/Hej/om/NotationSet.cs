namespace Saxon.Hej.om
{
    /// <summary>A set of declared notations, against which xs:NOTATION values are checked.</summary>
    public interface NotationSet
    {
        /// <summary>True if a notation with this namespace URI and local name is declared.</summary>
        bool isDeclaredNotation(NamespaceUri uri, string local);
    }
}
