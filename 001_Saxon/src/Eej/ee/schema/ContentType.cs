using System;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema;
///
/// Object representing the content type of a complex type
///
public class ContentType
{
    /// <summary>
    /// Holds the parts of a complex type's content: variety, particle, open content and simple
    /// type.
    /// </summary>
    public int              variety;
    public Particle         particle;
    public Wildcard         openContentWildcard;
    public string           openContentMode;
    public SimpleType       simpleTypeDefinition;
}
