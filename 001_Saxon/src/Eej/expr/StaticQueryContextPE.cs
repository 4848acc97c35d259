/*
 * Holds a caller-supplied extension function library and returns it from the overridden getter, so
 * the base query context sees it as its extension library.
 */
using Saxon.Eej.config;
using Saxon.Hej;
using Saxon.Hej.functions;
using Saxon.Hej.query;

namespace Saxon.Eej.expr
{
    /// <summary>
    /// StaticQueryContext for Saxon-EE
    /// </summary>
    public class StaticQueryContextPE : StaticQueryContext
    {
        private FunctionLibrary extensionFunctionLibrary;

        public StaticQueryContextPE(Configuration config) : base(config)
        {
        }

        public StaticQueryContextPE(ProfessionalConfiguration config, bool initialize) : base(config, initialize)
        {
        }

        public void setExtensionFunctionLibrary(FunctionLibrary library)
        {
            // Replaces any library set earlier; until this is called the getter returns null.
            extensionFunctionLibrary = library;
        }

        public override FunctionLibrary getExtensionFunctionLibrary()
        {
            return extensionFunctionLibrary;
        }

    }
}
