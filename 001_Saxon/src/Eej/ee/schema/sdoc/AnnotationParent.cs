using Saxon.Eej.ee.schema;

using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema.sdoc
{
    /// <summary>
    /// This class represents a schema element that may have an annotation as its only child
    /// </summary>
    public abstract class AnnotationParent : SchemaElement
    {
        /// <summary>
        /// Check validity of this element as defined in the XML Schema spec
        /// </summary>
        /// <param name="compiler">Not currently used</param>
        public override void validate(SchemaCompiler compiler) => checkOnlyChildIsAnnotation();
    }
}
