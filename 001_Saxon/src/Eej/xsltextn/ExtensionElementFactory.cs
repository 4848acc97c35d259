using Type = System.Type;

namespace Saxon.Eej.xsltextn
{
    /// <summary>
    /// Interface to be implemented by an ExtensionElementFactory registered with the Saxon configuration.
    /// </summary>
    /// <remarks>
    /// This interface must be implemented by an ExtensionElementFactory that is registered with Saxon through the
    /// Configuration API, for example via
    /// <c>Configuration.registerExtensionFactory(string, ExtensionElementFactory)</c>.
    /// </remarks>

    public interface ExtensionElementFactory {

        // Note: there is a separate registry for XSLT-defined elements and for Java/.NET code defined elements.
        // This is becauyse the binding is different: the element is named using the namespace-uri and local-name,
        // which distinguishes a "user-defined XSLT element" from a "Java/.NET extension element".

        /**
         * Get the class corresponding to an element in the namespace of this factory. This class must
         * be a subclass of {@link StyleElement}, and must have a default constructor. It will
         * be instantiated once, when the stylesheet element is first encountered; at
         * stylesheet compile time. It will then be copied for each occurrence of the
         * corresponding stylesheet element in the stylesheet, so its state when copied
         * should be exactly as it is immediately after construction.
         *
         * @param localname the local part of the name of the element
         */

        System.Type getExtensionClass(string localname);
    }

}
