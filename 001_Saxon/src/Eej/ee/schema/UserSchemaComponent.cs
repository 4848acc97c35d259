using System.Collections.Generic;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// Interface implemented by all the schema components that can be created as a result of schema compilation
    /// (that is Annotation, ComplexType, SimpleType, SchemaType, ElementDecl, AttributeDecl, ModelGroup, ModelGroupDefinition,
    /// IdentityConstraint, and several of the particles).
    /// </summary>
    public interface UserSchemaComponent : SchemaComponent
    {
        /// <summary>
        /// Fix up the references between schema components
        /// </summary>
        /// <param name="compiler">the SchemaCompiler in use</param>
        /// <returns>true if the fix-up succeeds; false if it fails (for example because of unresolved references)</returns>

        bool fixup(SchemaCompiler compiler);

        /// <summary>
        /// Search for cycles between type-type or element-type references
        /// </summary>
        /// <param name="references">A stack holding the chain of references currently being explored.
        ///                        This stack must be empty on the initial call</param>
        /// <param name="compiler">The SchemaCompiler holding the parent schema</param>
        /// <throws> SchemaException if a cycle is detected </throws>

        void lookForCycles(Stack<SchemaComponent> references, SchemaCompiler compiler);


        /// <summary>
        /// Check for conflicts between schema components.
        /// </summary>
        /// <param name="compiler">The schema compiler</param>
        /// <returns> true if there are no conflicts, false if there are </returns>
        bool validate(SchemaCompiler compiler);


        /// <summary>
        /// Do elaboration of the content model by adding any positions in content models
        /// that are implied by textual position
        /// </summary>
        /// <param name="compiler">The schema compiler</param>
        /// <throws> SchemaException if elaboration fails </throws>
        void elaborate(SchemaCompiler compiler);
    }
}
