namespace Saxon.Hej.type
{
    /// <summary>Reasoning about the relationships between types.</summary>
    public class TypeHierarchy
    {
        /// <summary>The type itself if it is named, else its nearest named ancestor.</summary>
        public static SchemaType getNearestNamedType(SchemaType type)
        {
            while (type.isAnonymousType())
            {
                type = type.getBaseType();
            }
            return type;
        }
    }
}
