// The namespace of the Java-style API for streaming XML readers and writers. No type of it is used yet; it is declared
// so that the callers' using directives resolve.
namespace Saxon.Ejavax.xml.stream
{
}
