using Saxon.Eej.config;
using Saxon.Ejavax.xml.transform;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// Interface representing a named reference to a schema component.
    /// </summary>
    public interface ComponentReference : Location, SourceLocator
    {
        /// <summary>
        /// Returns the configuration that owns the referenced component.
        /// </summary>
        EnterpriseConfiguration getConfiguration();

        /// <summary>
        /// Resolve the reference if possible. But do not fail if the target is not found.
        /// </summary>

        void tryToResolve(SchemaCompiler compiler, bool fatal);

        /// <summary>
        /// Test whether the component containing this reference has been resolved to a target
        /// </summary>
        /// <returns>true if resolved</returns>
        bool isResolved();

        /// <summary>
        /// Test whether the reference is a dangling reference
        /// </summary>
        /// <returns>true if this is a dangling reference</returns>
        bool isDangling();

        /// <summary>
        /// Get the actual target of the reference
        /// </summary>
        /// <returns>the target if it has been resolved, else null</returns>
        SchemaComponent getTarget();

        /// <summary>
        /// Get the name of the referenced component
        /// </summary>
        /// <returns>the QName of the referenced component</returns>
        StructuredQName getTargetComponentName();
        
        /// <summary>
        /// Get the symbol space of the reference: one of
        /// StandardNames.XSD_ELEMENT_DECLARATION,
        /// StandardNames.XSD_NOTATION_DECLARATION,
        /// StandardNames.XSD_ATTRIBUTE_DECLARATION,
        /// StandardNames.XSD_ATTRIBUTE_GROUP,
        /// StandardNames.XSD_GROUP,
        /// StandardNames.XSD_IDENTITY_CONSTRAINT,
        /// StandardNames.XSD_MODEL_GROUP,
        /// StandardNames.XSD_SIMPLE_TYPE,
        /// StandardNames.XSD_COMPLEX_TYPE
        /// </summary>
        int getSymbolSpace();
    }
}
