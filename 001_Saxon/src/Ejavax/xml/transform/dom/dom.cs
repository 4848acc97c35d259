// The namespace of the Java-style API for DOM tree sources and results. No type of it is used yet; it is declared
// so that the callers' using directives resolve.
namespace Saxon.Ejavax.xml.transform.dom
{
}
