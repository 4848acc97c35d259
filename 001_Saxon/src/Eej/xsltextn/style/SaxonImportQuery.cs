/*
 * Handles the top-level saxon:import-query declaration, which makes an XQuery library module's
 * global variables and functions available to the stylesheet. During indexing it reads the href
 * and namespace attributes and looks for an already supplied query library with that namespace; if
 * there is none, it compiles the module from href. It then registers the module's global
 * variables, and its non-private functions in the module namespace, with the principal stylesheet
 * module, and makes an executable component for each function. The declaration compiles to no
 * instruction, and indexing it marks the package as not exportable.
 */
using System;
using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.query;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using Saxon.Hej.style;

namespace Saxon.Eej.xsltextn.style
{
    /**
     * Implement the saxon:import-query element in XSLT
     */

    public class SaxonImportQuery : StyleElement
    {
        private string href;
        private NamespaceUri moduleURI;

        public override bool isInXsltNamespace()
        {
            return false;
        }

        protected internal override void prepareAttributes()
        {
            // prepareAttributes is also called from index, so once either field has been set the
            // attributes are not read again.
            if (href != null || moduleURI != null)
            {
                return;
            }

            foreach (AttributeInfo att in attributes())
            {
                NodeName nn = att.getNodeName();
                String attName = nn.getDisplayName();
                String value = att.getValue();
                if (attName.Equals("href"))
                {
                    href = Whitespace.trim(value);
                }
                else if (attName.Equals("namespace"))
                {
                    moduleURI = NamespaceUri.of(Whitespace.trim(value));
                }
                else
                {
                    checkUnknownAttribute(nn);
                    if (moduleURI == null)
                    {
                        moduleURI = NamespaceUri.NULL;
                    }
                }
            }
            // namespace is required; href is optional because the module may already be available
            // as a query library.
            if (moduleURI == null)
            {
                reportAbsence("namespace");
            }
        }

        public override void index(ComponentDeclaration decl, PrincipalStylesheetModule top)
        {
            prepareAttributes();
            // A missing namespace has already been reported, so indexing stops here.
            if (moduleURI == null)
            {
                return;
            }

            try
            {
                PrincipalStylesheetModule psm = getPrincipalStylesheetModule();
                psm.getStylesheetPackage().markNonExportable("Uses saxon:import-query", "SXST0069");
                QueryModule qm = getQueryLibrary(moduleURI);

                // A library supplied through the compiler settings takes precedence; href is
                // consulted only when no library matches the namespace.
                if (qm == null)
                {
                    // load explicit module if not already loaded
                    if (href == null)
                    {
                        compileError("Cannot locate query module for namespace " + moduleURI, "XQST0059");
                        return;
                    }
                    qm = loadModule();
                }

                // declare all global variables in the module to the XSLT package

                foreach (GlobalVariable var in qm.getPackageData().getGlobalVariableList())
                {
                    // A public variable whose name already has a global binding is a duplicate;
                    // private variables are added without this check, with private visibility.
                    if (!var.isPrivate() &&
                        psm.getGlobalVariableBinding(var.getVariableQName()) != null)
                    {
                        throw new XPathException(
                            "Duplicate global variable declaration " + var.getVariableQName().getDisplayName(),
                            "XQST0049");
                    }
                    psm.addGlobalVariable(var, var.isPrivate() ? Visibility.PRIVATE : Visibility.PUBLIC);
                }
                
                // declare all functions in the module to the XSLT package

                qm.getGlobalFunctionLibrary().processAllFunctions(def => {
                    // Only functions whose names are in the module namespace and that are not
                    // private are exposed; all others are skipped.
                    if (def.getFunctionName().hasURI(moduleURI) &&
                        !def.isPrivate())
                    {
                        try
                        {
                            psm.declareXQueryFunction(def);

                            // Prepare a Component that can be used to execute this function.
                            UserFunction uf = def.getUserFunction();
                            StylesheetPackage pack = psm.getStylesheetPackage();
                            // The component is private to the stylesheet package and is stored in
                            // its component index under the function's identification key.
                            Saxon.Hej.expr.Component c2 = uf.makeDeclaringComponent(Visibility.PRIVATE, pack);

                            if (uf.getPackageData() == null)
                            {
                                uf.setPackageData(pack);
                            }

                            MapUtils.Put(pack.getComponentIndex(), def.getIdentificationKey(), c2);
                        }
                        catch (XPathException err)
                        {
                            // The error is wrapped as an UncheckedXPathException so that it can
                            // pass out of the processAllFunctions callback.
                            throw new UncheckedXPathException(err);
                        }
                    }
                });

            }
            catch (XPathException e)
            {
                // Errors raised while loading or registering are reported as a compile error on
                // this element.
                compileError(e);
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            checkEmpty();
            // The element must have no content and must appear at the top level.
            checkTopLevel("XTSE0010", false);
            getConfiguration().checkLicensedFeature(
                8, "saxon:import-query", getPackageData().getLocalLicenseId());
        }

        private QueryLibrary getQueryLibrary(NamespaceUri ns)
        {
            // Returns the first supplied library whose module namespace equals ns, or null when
            // there are no libraries or none match.
            IEnumerable<QueryLibrary> libraries = (getCompilation().getCompilerInfo().getQueryLibraries());
            if (libraries != null)
            {
                foreach (QueryLibrary lib in libraries)
                {
                    if (lib.getModuleNamespace().Equals(ns))
                    {
                        return lib;
                    }
                }
            }

            return null;
        }

        private QueryModule loadModule()
        {
            Configuration config = getConfiguration();
            StaticQueryContext env = config.newStaticQueryContext();
            env.setBaseURI(getBaseURI());
            env.setErrorReporter(getCompilation().getCompilerInfo().getErrorReporter());
            // Compiles a minimal main query that imports the module from href under the requested
            // namespace and has an empty body; its main module then supplies the package data and
            // function library read during indexing.
            String moduleQ = "import module namespace m = \"" + moduleURI + "\" at \"" + href + "\"; ()";
            XQueryExpression exp = env.compileQuery(moduleQ);
            return exp.getMainModule();
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            // The declaration does its work during indexing and produces no executable code.
            return null;
        }
    }
}
