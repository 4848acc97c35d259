using System.Diagnostics.CodeAnalysis;
using Saxon.Eej.ee.schema;
using Saxon.Ejava.io;
using Saxon.Ejava.lang;
using Saxon.Hej;
using Saxon.Hej.@event;

namespace Saxon.Ejavax.xml.transform
{
    /// <summary>
    /// Implementation of javax.xml.transform.Source
    /// </summary>
    [SuppressMessage("Design", "IDE1006:Naming Styles", Justification = "Mimic Java API")]
    public interface Source
    {
        /**
         * If the XMLReader.parse() method is called with the Source for this
         * source object, the reader's InputSource property will be set to
         * the return value of this method call.
         *
         * @return The systemID that was set with setSystemID, or null
         * if setSystemID was not called.
         */
        string getSystemId();

        /**
         * If the XMLReader.parse() method is called with the Source for this
         * source object, the reader's InputSource property will be set to
         * the object passed as setSystemID().
         *
         * <p>Setting a system identifier impacts all input sources, including
         * those previously set by calls to any other setter methods.</p>
         * <p>
         * Setting a system identifier impacts input sources set by earlier
         * calls to setInputStream() or setReader(). If there were input
         * sources set earlier by calls to setInputStream() or setReader(),
         * those input sources must not be changed.</p>
         *
         * @param uri The system identifier as a URL string.
         */
        void setSystemId(string uri);
    }
}
