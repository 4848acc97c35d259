// The namespace of the Java-style API for SOAP messages. No type of it is used yet; it is declared
// so that the callers' using directives resolve.
namespace Saxon.Ejavax.xml.soap
{
}
