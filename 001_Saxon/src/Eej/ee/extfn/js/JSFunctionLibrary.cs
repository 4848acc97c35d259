using System;
using System.Collections.Generic;
using Saxon.Ejava.util;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.om;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.z;
using Array = System.Array;

namespace Saxon.Eej.ee.extfn.js {

    /// <summary>
    /// A function library containing Javascript functions used when the dynamic XPath evaluator is used in
    /// a Javascript environment such as Saxon-CE, or in tests such as QT3 where such an environment is
    /// simulated for testing purposes.
    /// </summary>

    public class JSFunctionLibrary : FunctionLibrary {

        /*@NotNull*/
        public bool isAvailable(SymbolicName.F functionName, Schema schema, int languageLevel) {
            // Any name in the GLOBAL_JS namespace is reported as available, whatever its arity or
            // language level.
            return NamespaceUri.GLOBAL_JS.Equals(functionName.getComponentName().getNamespaceUri());
        }

        /*@Nullable*/
        public Expression bind(SymbolicName.F functionName, Expression[] staticArgs,
                                IDictionary<StructuredQName, int> keywords, StaticContext env, IList<string> reasons)  {
            StructuredQName fName = functionName.getComponentName();
            Expression result;
            if (NamespaceUri.GLOBAL_JS.Equals(fName.getNamespaceUri())) {
                // The call is turned into a positional array, so argument names have nothing to
                // bind to and the call is refused.
                if (keywords != null && keywords.Count != 0) {
                    reasons.Add("Calls to external Javascript functions cannot use keyword arguments");
                    return null;
                }
                try {
                    // The local name is called as a method of window, with every static argument
                    // wrapped in one array.
                    Expression win = IXSLFunctionSet.getInstance().makeFunction("window", 0).makeFunctionCall();
                    result = IXSLFunctionSet.getInstance().makeFunction("call", 3).makeFunctionCall(
                        win, new StringLiteral(fName.getLocalPart()), new SquareArrayConstructor(Arrays.asList(staticArgs)));
                    result.setRetainedStaticContext(env.makeRetainedStaticContext());
                } catch (XPathException e) {
                    // A failure here adds a reason and returns null, so the binding falls to other
                    // libraries.
                    reasons.Add(e.Message);
                    return null;
                }

            } else {
                return null;
            }

            return result;
        }

        /*@NotNull*/
        public FunctionLibrary copy() {
            // The library holds no state, so one instance can be shared.
            return this;
        }

        /*@Nullable*/
        public FunctionItem getFunctionItem(SymbolicName.F functionName, StaticContext staticContext) {
            // Dynamic function items are not offered; only static calls are bound.
            return null;
        }

        /// <summary>
        /// Set the configuration
        /// </summary>
        /// <param name="config">the Saxon Configuration object</param>
        public virtual void setConfiguration(Configuration config) {
        }

    }
}
