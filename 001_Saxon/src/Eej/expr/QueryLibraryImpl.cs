using System.Linq;
using Saxon.Hej;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.query;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.expr;
using Saxon.Eej.functions.qt4.pin;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.expr
{
    /// <summary>
    /// An XQuery library module that can be linked to the modules that import it, making its
    /// functions and global variables available to them.
    /// </summary>

    public class QueryLibraryImpl : QueryLibrary
    {

        /// <summary>
        /// Create the QueryLibrary
        /// </summary>
        /// <param name="sqc">the static query context in use</param>
        ///
        public QueryLibraryImpl(StaticQueryContext sqc) : base(sqc)
        {
        }

        /// <summary>
        /// Link a query library module to the module that imports it, by registering all
        /// the functions and global variables in the imported module
        /// </summary>
        /// <param name="importer">the module that does the importing</param>
        /// <exception cref="XPathException"> if any failure occurs</exception>

        public override void link(QueryModule importer)
        {
            XQueryFunctionLibrary imported = getGlobalFunctionLibrary();
            XQueryFunctionLibrary importing =
                importer.getTopLevelModule().getGlobalFunctionLibrary();

            // We link all functions and variables in a library module whether or not
            // they are actually used within the module.
            // As a small optimization, we don't copy library functions to the importing
            // module, we leave them in the imported module, but ensure that they
            // can be looked up from this module via the function library.

            foreach (NamespaceUri uri in imported.getNamespaces())
            {
                // Functions are registered by reference, not copied, so the importing module looks
                // them up in the imported module's library.
                importing.addFunctions(uri, imported.getFunctionsForNamespace(uri));
            }

            // Link the global variables in the imported module by creating copies of them
            // in the importing module. We preserve the link back to the original module/variable,
            // which comes in handy when copying the entire package into a stylesheet.

            foreach (GlobalVariable gv in getImportedGlobalVariables())
            {
                // Parameters stay parameters, so an external value can still be supplied to an
                // imported GlobalParam.
                GlobalVariable gv2 = gv is GlobalParam
                    ? new GlobalParam()
                    : new GlobalVariable();
                gv2.setPackageData(importer.getPackageData());
                gv2.setVariableQName(gv.getVariableQName());
                gv2.setRequiredType(gv.getRequiredType());
                // The body expression is shared with the original variable, not copied.
                gv2.setBody(gv.getBody());
                gv2.setLineNumber(gv.getLineNumber());
                gv2.setColumnNumber(gv.getColumnNumber());
                gv2.setSystemId(gv.getSystemId());
                // Keeps the link back to the imported variable for later use of the whole package.
                gv2.setOriginalVariable(gv);
                importer.declareVariable(gv2);
            }
        }
    }

}
