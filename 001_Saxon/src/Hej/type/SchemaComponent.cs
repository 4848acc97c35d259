namespace Saxon.Hej.type
{
    /// <summary>A component of a schema: a type, a declaration, a model group, a facet, ...</summary>
    public interface SchemaComponent
    {
        SchemaValidationStatus getValidationStatus();

        /// <summary>The redefinition level: 0 for an original component, n for one redefined n times.</summary>
        int getRedefinitionLevel();
    }
}
