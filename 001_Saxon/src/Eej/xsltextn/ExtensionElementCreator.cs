/*
 * Delegate mapping a local element name to a StyleElement, null when unknown.
 */
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Hej.type;

namespace Saxon.Eej.xsltextn
{
    public delegate StyleElement ExtensionElementCreator(string localname);
}
