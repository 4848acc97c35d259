namespace Saxon.Hej.om
{
    /// <summary>Bit-significant options for copying a node to a receiver (<c>NodeInfo.copy</c>).</summary>
    public static class CopyOptions
    {
        /// <summary>Copy all the in-scope namespaces of each element, not only those its name and attribute names use.</summary>
        public const int ALL_NAMESPACES = 2;

        /// <summary>Keep the type annotations of elements and attributes, rather than making them untyped.</summary>
        public const int TYPE_ANNOTATIONS = 4;
    }
}
