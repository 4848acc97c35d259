using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.elab;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Impl.Helpers;
using Saxon.Impl.Parallel;
using NumberFormatException = Saxon.Ejava.lang.NumberFormatException;
using UnsupportedOperationException = Saxon.Ejava.lang.UnsupportedOperationException;

namespace Saxon.Eej.ee.parallel {
    /// <summary>
    /// A for-each expression that can be evaluated in parallel, as defined
    /// by a parallel-for-each element in the stylesheet. This
    /// class is a subclass of the open-source ForEach instruction, with additional logic
    /// for parallel evaluation.
    /// </summary>
    public class MultithreadedForEach : ForEach {

        /// <summary>
        /// containsTailCall is not passed to the base constructor; false is always passed in its
        /// place.
        /// </summary>
        public MultithreadedForEach(Expression select, Expression action, bool containsTailCall,
            Expression threads) : base(select, action, false, threads)
        {
        }

        /// <summary>
        /// Determine whether this parallel for-each expression is multi-threaded
        /// </summary>
        /// <param name="config">The configuration</param>
        /// <returns>Always true for a ParallelForEach expression</returns>

        public override bool isMultiThreaded(Configuration config) {
            return true;
        }

        /// <summary>
        /// Perform optimisation of this expression and its subexpressions.
        /// </summary>
        /// <remarks>
        /// This method is called after all references to functions and variables have been resolved
        /// to the declaration of the function or variable, and after all type checking has been done.
        /// </remarks>
        /// <param name="visitor">an expression visitor</param>
        /// <param name="contextInfo">the static context item for the set of nodes being iterated over</param>
        /// <returns>the optimised expression</returns>

        public override Expression optimize(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo) {

            Expression e = base.optimize(visitor, contextInfo);
            if (e != this) {
                return e;
            }

            // Any enclosing let whose variable the action uses is made eager, so the value is
            // computed once before worker threads read it.
            for (Expression p = getParentExpression(); p != null; p = p.getParentExpression()) {
                if (p is LetExpression && ExpressionTool.dependsOnVariable(getAction(), new Binding[] {(LetExpression) p} )) {
                    ((LetExpression) p).setNeedsEagerEvaluation(true);
                }
            }

            return this;
        }


        /// <summary>
        /// Copy an expression. This makes a deep copy.
        /// </summary>
        /// <returns>the copy of the original expression</returns>
        /// <param name="rebindings">Establishes how references to local variables (both references
        /// within the copied subtree, and references from elsewhere to variables bound in the copied subtree)
        /// need to be renumbered</param>

        public override Expression copy(RebindingMap rebindings) {
            MultithreadedForEach result = new MultithreadedForEach(getSelect().copy(rebindings),
                getAction().copy(rebindings), containsTailCall, getThreads());
            result.setInstruction(isInstruction());
            return result;
        }

        /// <summary>
        /// Return an implementation method.
        /// </summary>
        /// <returns>The result will always be a bitwise-or of some combination of the values
        /// <c>ExpressionTool.ITERATE_METHOD</c>, <c>ExpressionTool.PROCESS_METHOD</c>,
        /// and <c>ExpressionTool.EVALUATE_METHOD</c>; there are no negative indications.</returns>
        public override int getImplementationMethod() {
            // The process method is the implementation of this expression.
            return PROCESS_METHOD;
        }


        private int evaluateThreads(XPathContext context)
        {
            // With no threads attribute, one thread is used.
            if (threadsOp == null) {
                return 1;
            }

            string s = getThreads().evaluateAsString(context).ToString();
            int threadCount = 0;
            try
            {
                // The value is parsed as a whole number, so a value such as "2.5" raises XPath
                // error about 'threads' with this expression's location.
                threadCount = Utils.ParseInt(s);
            } catch (NumberFormatException )
            {
                throw new XPathException("Value of 'threads' is not an integer (" + s + ")")
                    .withLocation(getLocation())
                    .withXPathContext(context);
            }
            return threadCount;
        }

        public override SequenceIterator iterate(XPathContext context)
        {
            PullEvaluator evaluator = makeElaborator().elaborateForPull();
            return evaluator(context);
        }

        /// <summary>
        /// Push the results through the elaborator too (its push evaluator reads the multithreaded
        /// iterator), so the items are processed in the threads and written in their order.
        /// </summary>
        public override void process(Outputter output, XPathContext context)
        {
            dispatchTailCall(makeElaborator().elaborateForPush()(output, context));
        }

        public override string getExpressionName() {
            return "multithreadedForEach";
        }

        protected internal override void explainThreads(ExpressionPresenter @out) {
            @out.setChildRole("threads");
            getThreads().export(@out);
        }

        /// <summary>
        /// Get the Elaborator for a multithreaded for-each expression
        /// </summary>
        /// <returns>a MultithreadedForEachElaborator</returns>
        public override Elaborator getElaborator()
        {
            return new MultithreadedForEachElaborator();
        }


        /// <summary>
        /// <see cref="Elaborator"/> for a multithreaded for-each expression
        /// </summary>
        public class MultithreadedForEachElaborator : PullElaborator
        {
            private StringEvaluator makeThreadsEvaluator(MultithreadedForEach forEach)
            {
                if (forEach.threadsOp == null)
                {
                    // With no threads attribute, the evaluator gives "1" for any context.
                    return context => "1";
                }
                else
                {
                    return forEach.getThreads().makeElaborator().elaborateForString(true);
                }
            }

            private int evaluateThreads(MultithreadedForEach forEach, StringEvaluator threadsEvaluator, XPathContext context)
            {
                if (forEach.threadsOp == null)
                {
                    return 1;
                }

                string s = threadsEvaluator(context);

                try
                {
                    return Utils.ParseInt(s);
                }
                catch (NumberFormatException)
                {
                    throw new XPathException("Value of 'threads' is not an integer (" + s + ")")
                        .withLocation(forEach.getLocation())
                        .withXPathContext(context);
                }
            }

            public override PullEvaluator elaborateForPull()
            {
                MultithreadedForEach forEach = (MultithreadedForEach)getExpression();
                var select = forEach.getSelectExpression().makeElaborator().elaborateForPull();
                var action = forEach.getActionExpression().makeElaborator().elaborateForPull();
                var threadsEvaluator = makeThreadsEvaluator(forEach);



                // The threads value and the select sequence are evaluated again each time the
                // expression runs, so threads can vary with the context. The action runs in a
                // minor context whose current iterator is the focus tracker.
                return context => {
                    int threads = evaluateThreads(forEach, threadsEvaluator, context);
                    XPathContextMinor c2 = context.newMinorContext();
                    var ips = select(context);
                    // Passing true asks the controller for a focus tracker suited to multiple
                    // threads sharing it.
                    var fit = c2.getController().makeFocusTracker(ips, true);
                    c2.setCurrentIterator(fit);
                    // The items are mapped in the threads as the iterator is made; then any threads they started are waited for.
                    XPathContextMajor.ThreadManager threadManager = context.getConfiguration().makeThreadManager();
                    SequenceIterator result = new MultithreadedContextMappingIterator(action, c2, threads);
                    threadManager?.waitForChildThreads();
                    return result;
                };
            }

            public override UpdateEvaluator elaborateForUpdate()
            {
                // Updating expressions always throw here, so multithreaded evaluation is never
                // used for updates.
                throw new UnsupportedOperationException("Multi-threading is not supported for updating expressions");
            }
        }
    }
}
