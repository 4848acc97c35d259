using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using System;
using Saxon.Hej;
using Saxon.Hej.style;

namespace Saxon.Eej.functions.extfn {
    /// <summary>
    /// Saxon extension function saxon:evaluate()
    /// </summary>
    public class Evaluate : SystemFunction {


        /// <summary>
        /// Holds everything needed to evaluate one compiled expression repeatedly with different
        /// variable bindings.
        /// </summary>
        public class PreparedExpression : ContextOriginator {
            public IndependentContext expStaticContext;
            public Expression expression;
            public XPathVariable[] variables;
            public SlotManager stackFrameMap;
        }

        /// <summary>
        /// Create the static context for the expression being compiled
        /// </summary>
        protected internal IndependentContext makeStaticContext(XPathContext context, /*@Nullable*/ NodeInfo namespaceOrigin, String baseUri) {
            RetainedStaticContext rsc = getRetainedStaticContext();
            IndependentContext ic = rsc.reinstate();
            ic.setBaseURI(baseUri);
            ic.setExecutable(context.getController().getExecutable());
            ic.setXPathLanguageLevel(31);
            // A supplied node gives the in-scope namespaces; otherwise the calling expression's
            // namespaces and default element namespace are used.
            if (namespaceOrigin != null) {
                ic.setNamespaces(namespaceOrigin);
            } else {
                ic.setNamespaceResolver(rsc);
                ic.setDefaultElementNamespace(rsc.getDefaultElementNamespace());
            }
            PackageData pack = getRetainedStaticContext().getPackageData();
            // A stylesheet package lends its own function library; any other host uses the
            // executable's library.
            if (pack is StylesheetPackage) {
                ic.setFunctionLibrary(((StylesheetPackage)pack).getFunctionLibrary());
            } else {
                // always use a library that knows about extension functions, even if they aren't available
                ic.setFunctionLibrary(context.getController().getExecutable().getFunctionLibrary());
            }
            return ic;
        }

        /**
         * Prepare an XPath expression ready for evaluation; the expression must have been
         * pre-validated.
         *
         * @param exprText       the XPath expression to be evaluated
         * @param namespaceOrigin Null in the first version of the function
         * @param baseUri        the base URI used for resolving any relative URIs in the expression
         * @param functionName   the name of the function calling this method, for error reporting
         * @param context        the dynamic evaluation context
         * @return a PreparedExpression ready for repeated evaluation using different variable bindings
         */

        protected internal PreparedExpression prepareExpression(
                String exprText, /*@Nullable*/ NodeInfo namespaceOrigin, String baseUri, String functionName, XPathContext context)
                /*@NotNull*/ {
            Configuration config = context.getConfiguration();
            IndependentContext env = makeStaticContext(context, namespaceOrigin, baseUri);

            Executable exec = context.getController().getExecutable();
            env.setExecutable(exec);
            env.setXPathLanguageLevel(exec.getTopLevelPackage().getHostLanguageVersion());
            // Undeclared variables are accepted at compile time; a variable not bound at call time
            // has no value set in its slot.
            env.setAllowUndeclaredVariables(true);
            env.setFunctionLibrary(exec.getFunctionLibrary());


            PreparedExpression prepared = new PreparedExpression();
            prepared.expStaticContext = env;

            // declare the parameters as variables
            prepared.variables = new XPathVariable[10];
            for (int i = 1; i < 10; i++) {
                prepared.variables[i - 1] = env.declareVariable(NamespaceUri.NULL, "p" + i);
            }

            // Parse the expression
            Expression expr;
            try {
                // Parsing runs to END_OF_INPUT, so trailing text after a complete expression is a
                // static error.
                expr = ExpressionTool.make(exprText, env, 0, Tokenizer.END_OF_INPUT, null);
            } catch (XPathException err) {
                // The message is prefixed with the calling function's name, so errors report
                // saxon:evaluate or the name a subclass passes.
                throw err.withMessage("Static error in XPath expression supplied to " + functionName + ": " +
                        err.Message.Trim()).withXPathContext(context);
            }

            // Type-check the expression

            var contextItemType = AnyItemType.getInstance();
            var visitor = ExpressionVisitor.make(env);
        
            // Calls to current() are rewritten before type checking, which is the order the
            // visitor expects.
            expr = ExpressionTool.resolveCallsToCurrentFunction(expr);
            // The context item may be absent, so an expression that needs one fails only when
            // evaluated.
            var cisInfo = config.makeContextItemStaticInfo(contextItemType, Optionality.OPTIONAL);
            expr = expr.typeCheck(visitor, cisInfo);
            prepared.stackFrameMap = env.getStackFrameMap();
            // Slots are allocated after type checking, starting past the variables already in the
            // frame, so p1 to p9 keep their slot numbers for the caller to bind.
            ExpressionTool.allocateSlots(expr, prepared.stackFrameMap.getNumberOfVariables(), prepared.stackFrameMap);
            prepared.expression = expr;
            return prepared;

        }

        /**
         * call method as described by interface Callable. The supplied XPathContext will not be used,
         * a clean one will be created using getConfiguration() on the context
         */

        public override Sequence call(XPathContext context, Sequence[] arguments) {

            // Create a new context for evaluating the expression
            XPathContextMajor cleanContext = context.newCleanContext();

            // Prepare the XPath expression

            String exprText = arguments[0].head().getStringValue();
            // The expression is recompiled on every call; nothing is cached between calls.
            PreparedExpression pexp = prepareExpression(exprText, null,
                getStaticBaseUriString(), "saxon:evaluate", cleanContext);

            // Set up the XPath evaluation context (the dynamic context)

            cleanContext.setOrigin(pexp);
            // The frame must be opened with the expression's own slot map before any variable is
            // set.
            cleanContext.openStackFrame(pexp.stackFrameMap);
            // Argument v is bound to p(v). With ten or more extra arguments, the tenth index into
            // variables is null and fails.
            for (int v = 1; v < arguments.Length; v++) {
                int slot = pexp.variables[v - 1].getLocalSlotNumber();
                cleanContext.setLocalVariable(slot, arguments[v].materialize());
            }
            // The caller's focus is carried over, so the evaluated expression sees the same
            // context item and position.
            cleanContext.setCurrentIterator(context.getCurrentIterator());

            // Evaluate the expression and return the result in lazy form

            Sequence result = SequenceTool.toLazySequence(pexp.expression.iterate(cleanContext));
            return result;
        }
    }

}
