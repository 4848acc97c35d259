using System;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.functions;
using Saxon.Hej.functions.hof;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Eej.config;
using Saxon.Eej.expr;
using Saxon.Eej.xsltextn.instruct;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.trans;

/**
 * A PackageLoader is responsible for reconstructing a package that has been exported to SEF format
 */

public class PackageLoaderPE : PackageLoaderHE {

    /// <summary>
    /// This registers loaders for the PE-only SEF elements in the shared element map. Each handler
    /// receives the loader and the SEF element and returns the rebuilt expression.
    /// </summary>
    static PackageLoaderPE() {
        eMap.Put("assign",
            (loader, element) =>
            {

                // The licence requirement is registered before the instruction is built.
                loader.needsPELicense("saxon:assign");
                StructuredQName varName = loader.getQNameAttribute(element, "name");
                Expression select = loader.getFirstChildExpression(element);
                Assign inst = new Assign(select);
                // Binding to the global variable is deferred to a completion action, run once
                // loading completes, when the variable's component can be looked up in the
                // top-level package regardless of where it appears in the SEF file.
                loader.completionActions.Add(() =>
                {
                    SymbolicName name = new SymbolicName(218, varName);
                    GlobalVariable gv = (GlobalVariable)loader.getTopLevelPackage().getComponent(name).getActor();
                    inst.fixup(gv);
                });
                return inst;

            });

        eMap.Put("deepUpdate",
            (loader, element) =>
            {

                loader.needsPELicense("saxon:deep-update");
                // If both flags appear, "m" takes precedence over "a". When neither is present the
                // target stays UNKNOWN.
                String flags = element.getAttributeValue(NamespaceUri.NULL, "flags");
                UpdateTarget target = UpdateTarget.UNKNOWN;
                if (flags.Contains("m"))
                {
                    target = UpdateTarget.MAP;
                }
                else if (flags.Contains("a"))
                {
                    target = UpdateTarget.ARRAY;
                }

                // These operands are located by their role attribute, not by position as in the
                // other handlers.
                Expression root = loader.getExpressionWithRole(element, "root");
                Expression select = loader.getExpressionWithRole(element, "select");
                Expression action = loader.getExpressionWithRole(element, "action");
                return new DeepUpdate2(target, root, select, action);

            });

        // Unlike assign, deepUpdate and while, this handler registers no licence requirement.
        eMap.Put("do",
            (loader, element) =>
            {
                return new DoInstr(loader.getFirstChildExpression(element));

            });


        eMap.Put("while",
            (loader, element) =>
            {

                loader.needsPELicense("saxon:while");
                Expression condition = loader.getFirstChildExpression(element);
                // The order is fixed: the first child is the condition and the second is the
                // action.
                Expression action = loader.getSecondChildExpression(element);
                return new While(condition, action);

            });
    }

    /**
     * Create a PackageLoader for use on the Enterprise Edition of the product
     *
     * @param config the Saxon configuration
     */

    public PackageLoaderPE(ProfessionalConfiguration config) : base(config) { }

    /**
     * Ignore details of schema namespaces in a Saxon-PE SEF file
     *
     * @param packageElement the SEF element representing the package
     */

    protected internal override void readSchemaNamespaces(NodeInfo packageElement) {
        // no action
    }

    /**
     * Make a new user function object
     *
     * @return the resulting user function object
     */
    protected internal override UserFunction makeFunction(string flags) {
        // An "m" anywhere in the flags string reloads the function as a MemoFunction; otherwise it
        // becomes an ordinary UserFunction.
        return flags.Contains("m") ? new MemoFunction() : new UserFunction();
    }
    /**
     * The only external function libraries available to SEF files (as distinct from executable files)
     * are calls to consructor functions. Any library can be provided as the vendor-supplied library,
     * but only the set of constructor functions will actually be used to resolve function calls at run-time.
     *
     * @param targetList the list of libraries to which this library is to be added
     * @param config     the Saxon configuration. Note that vendor-supplied extension functions are intended
     *                   to be made available only with a Saxon-PE or -EE configuration; however, this validation
     *                   is the responsibility of the calling code, which is called with the known target configuration.
     */
    protected internal override void addVendorFunctionLibrary(FunctionLibraryList targetList, Configuration config) {
        // The config must be a ProfessionalConfiguration for this cast. The whole vendor set is
        // added, but only its constructor functions are used at run time.
        FunctionLibrary soft = ((ProfessionalConfiguration)config).getVendorFunctionSet();
        targetList.addFunctionLibrary(soft);
    }

    /**
     * Make a vendor extension function library that can be used to support the EXPath Binary module
     * functions. This only needs to provide binary functions to support constructor functions and
     * static calls to existing functions; it does not need to support actual invocations of the binary
     * integration functions. <p>This should not bind
     * successfully to any user-defined functions, because all function calls and constructor functions
     * within the package have already been bound to functions within the package.</p>
     *
     * @param qName name of the function name to be used
     * @param arity the arity of the function
     * @return the function item reference
     */

    protected internal override SystemFunction makeEXPathBinaryFunction(StructuredQName qName, int arity) {
        // Only the local name and the arity select the function; the namespace is not consulted
        // here.
        return Saxon.Eej.functions.extfn.EXPathBinaryFunctionSet.getInstance().makeFunction(qName.getLocalPart(), arity);
    }

    /**
     * Make an XPath extension function for a system function for an external function matching a function name in the
     * EXPath File module. The function library only needs to return system functions needed for binding static
     * calls; other data can be used to reconstruct the executable form of the calls.
     *
     * @param qName name of the function name to be used
     * @param arity the arity of the function
     * @return the function item reference
     */
    protected internal override SystemFunction makeEXPathFileFunction(StructuredQName qName, int arity) {
        return Saxon.Eej.functions.extfn.EXPathFileFunctionSet.getInstance().makeFunction(qName.getLocalPart(), arity);
    }

    /**
     * Process a reference from one component to another. For example, a variable reference identifies
     * the variable that it refers to. At this stage the reference will have been constructed
     * by calling makeComponentReference or one of its variants such as makeFunctionCall, so the type
     * of Expression returned identifies the kind of component required. The purpose of this method
     * is to do any processing of the reference that the PackageLoader considers appropriate, for
     * example, binding a function call to the UserFunction that it refers to. If the reference (call)
     * is to a component other than the current one, the current component is added to the list of
     * dependencies.
     *
     * @param pack the package containing the reference. The components containing the references all
     *             belong to the same package.
     * @param call a reference to another component (such as a UserFunctionCall). During processing of
     *             the package, any ComponentInvocation must be replaced by an
     *             expression that implements the target (for example, by a ComponentInvocationCall,
     *             which calls the target component) or by binding the original to its target (for
     *             example, by binding a UserFunctionCall to its declared target UserFunction). If the
     *             functionVisiblity of the target component is private, the reference may be diagnosed
     *             at this time as an error.
     * @return false for success; true for a failure
     */
    protected internal override bool processComponentReference(StylesheetPackage pack, ComponentInvocation call) {
        SymbolicName target = call.getSymbolicName();
        // Only user function references are bound here, directly to the UserFunction found in this
        // package. A target absent from the package, and every other kind of reference, are left
        // to the base class.
        if (call is UserFunctionReference) {
            Component targetComp = pack.getComponent(target);

            if (targetComp == null) {
                return base.processComponentReference(pack, call);
            } else {
                ((UserFunctionReference)call).setFunction((UserFunction)targetComp.getActor());
            }
        } else {
            return base.processComponentReference(pack, call);
        }
        // False signals success.
        return false;
    }

}
