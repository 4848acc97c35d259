namespace Saxon.Hej.type
{
    using Saxon.Hej.om;

    /// <summary>A component of a schema: a type, a declaration, a model group, a facet, ...</summary>
    public interface SchemaComponent
    {
        SchemaValidationStatus getValidationStatus();

        /// <summary>The redefinition level: 0 for an original component, n for one redefined n times.</summary>
        int getRedefinitionLevel();

        /// <summary>A function that returns the component's properties by name, as the schema component model
        /// presents them; null for a component that has no such view.</summary>
        FunctionItem getComponentAsFunction() => null;
    }
}
