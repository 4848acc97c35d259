using System.Collections.Generic;
using Saxon.Api;
using Saxon.Eej.ee.stream;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.elab;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.query;
using Saxon.Hej.serialize;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Ejava.lang;
using Saxon.Ejavax.xml.transform;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Ejava.util;
using TreeModel = Saxon.Hej.om.TreeModel;


/**
 * Achieves the same effect as XQueryExpression, but uses extended techniques for optimising
 * and executing queries.
 */
namespace Saxon.Eej.ee.optim
{
    public class XQueryExpressionEE : XQueryExpression
    {

        private readonly bool isUpdating;
        private Inversion inversion = null;  // set if streaming
        internal PushEvaluator pusher = null;

        /**
         * Create the query expression.
         *
         * @param exp       the expression that computes the query
         * @param mainModule represents the static context in which the query was
         *                  compiled (including static namespaces)
         * @param streaming true if streaming is required
         */
        public XQueryExpressionEE(Expression exp, QueryModule mainModule, bool streaming)
          : base(exp, mainModule, streaming)
        {
            Configuration config = mainModule.getConfiguration();

            if (config.isLicensedFeature(4))
            {
                PackageData pd = mainModule.getPackageData();
                // Replace each StreamInstr with its streaming-prepared form; the replacement is
                // spliced in either at the root of the tree or into whichever operand of the
                // parent held the old node.
                ExpressionTool.processExpressionTree(expression, null, (expr, result) => {
                    if (expr is StreamInstr) {
                        Expression expr2 = ((StreamInstr)expr).prepareForStreaming(pd);
                        if (expr2 != expr) {
                            if (expr == expression)
                                expression = expr2;
                            else
                                foreach (Operand o in expr.getParentExpression().operands())
                                    if (o.getChildExpression() == expr)
                                        o.setChildExpression(expr2);
                            // Returning true marks that a node was replaced, so the walk does not
                            // descend into the discarded StreamInstr.
                            return true;
                        }
                    }
                    return false;
                });
            }

            // Streamability is checked only when streaming was requested and licensed; otherwise
            // inversion stays null and runStreamed will refuse to run.
            if (streaming && config.isLicensedFeature(4))
            {
                // A query that never reads the context item cannot consume the streamed document,
                // so it is rejected rather than run with the input ignored.
                if (!ExpressionTool.dependsOnFocus(exp))
                {
                    throw new XPathException("Streaming is not possible because the query does not use the context item");
                }

                // Global variables are evaluated outside the streamed pass, so any initializer
                // that reads the context item would need the whole document; one such variable is
                // enough to reject streaming.
                foreach (GlobalVariable var in mainModule.getModuleVariables())
                {
                    if (var.getBody() != null && ExpressionTool.dependsOnFocus(var.getBody()))
                    {
                        throw new XPathException(
                                "Streaming is not possible because a variable $" +
                                var.getObjectName().getDisplayName() + " depends on the context item");
                    }
                }

                // Collects the reasons the analysis gives, so that a failure names every one of
                // them in the message.
                IList<string> reasons = new List<string>();
                // With no declared context item type, any item is assumed; a declared type narrows
                // what the analysis may rely on.
                ItemType contextType = AnyItemType.getInstance();
                GlobalContextRequirement gcr = mainModule.getExecutable().getGlobalContextRequirement();
                if (gcr != null) {
                    contextType = gcr.getRequiredItemType();
                }
                // The context starts out striding, that is, positioned on the document as it is
                // read, with no random access to its nodes.
                ContextItemStaticInfoEE info = new ContextItemStaticInfoEE(contextType, false, Posture.STRIDING);
                PostureAndSweep pas = Streamability.getStreamability(expression, info, reasons);
                // A roaming posture or free-ranging sweep means the query would need to revisit or
                // look ahead in the input, which a single forward pass cannot supply.
                if (pas.getPosture() == Posture.ROAMING || pas.getSweep() == Sweep.FREE_RANGING)
                {
                    StringBuilder sb = new StringBuilder(256);
                    sb.append("Streaming is not possible. ");
                    foreach (string s in reasons)
                    {
                        sb.append(s);
                        sb.append(". ");
                    }
                    // Each collected reason is appended with its own ". " separator, so an empty
                    // list yields just the leading sentence.
                    throw new XPathException(sb.ToString(), "XTSE3430");
                }

                // The inverted form is what StreamWatch drives during runStreamed; its presence is
                // the flag that streaming was compiled.
                inversion = Inversion.invertExpression(expression, false);

            }

            // Both must hold: an updating module whose body has no update expressions is treated
            // as non-updating, and runUpdate then throws.
            this.isUpdating = mainModule.isUpdating() && expression.isUpdatingExpression();
        }


        /**
         * Low-level interface to run the compiled query and push the output to
         * a specified destination. <br/>
         *
         *
         * @param dest      The destination
         * @param context   The XPath dynamic evaluation context
         */
        protected internal override void processQuery(Outputter dest, XPathContext context)
        {
            // The push elaboration is built on the first call and reused afterwards.
            if (pusher == null) {
                pusher = expression.makeElaborator().elaborateForPush();
            }
            try {
                // The pusher may return a pending tail call, which must be dispatched here for the
                // output to be complete.
                Expression.dispatchTailCall(pusher(dest, context));
            } catch (UncheckedXPathException err) {
                // Unchecked wrappers raised during evaluation are unwrapped so callers see the
                // checked XPathException.
                throw err.getXPathException();
            }
        }

        /**
         * Ask whether the query is an updating query (that is, whether it is allowed to contain
         * update expressions)
         *
         * @return true if the query can contain updating expressions
         */

        public override bool isUpdateQuery()
        {
            return isUpdating;
        }

        /**
         * Create a Controller for the query. This provides fine-grained control if the
         * query is to be run in a non-standard manner, for example, with streamed rather
         * than tree-based data structures
         *
         * @param env the DynamicQueryContext. Must not be null.
         * @return a newly created Controller
         */

        public override Controller newController(DynamicQueryContext env)
        {
            Controller controller = new Controller(executable.getConfiguration(), executable);
            // Updates need a mutable tree model; when the configured model is not mutable, the
            // linked tree model is used instead.
            if (isUpdateQuery() && !controller.getModel().isMutable()) {
                controller.setModel(TreeModel.LINKED_TREE);
            }
            env.initializeController(controller);
            return controller;
        }

        /**
         * Execute an updating query, returning the set of top-level trees that are affected
         * by the update (typically either a root or a child node of the root)
         * @param dynamicEnv the XPath dynamic context, containing the focus and all other
         *                   run-time information needed for the query
         * @return a set of all the root nodes that were affected by the update
         * @throws XPathException if any dynamic error occurs while evaluating the
         * query, and also if the query is found not to be an updating query.
         */


        public override ISet<MutableNodeInfo> runUpdate(DynamicQueryContext dynamicEnv)
        {
            if (!isUpdating)
            {
                throw new XPathException("Calling runUpdate() on a non-updating query");
            }

            Configuration config = executable.getConfiguration();
            Controller controller = newController(dynamicEnv);
            controller.openTraceEpisode(); // also closed in the finally block
            XPathContextMajor context = initialContext(dynamicEnv, controller);
            try {
                // Updates are collected into a pending list and applied together only after the
                // whole body has been evaluated, so the body never sees its own changes.
                PendingUpdateList pul = config.newPendingUpdateList(
                    getPackageData().getImportedSchema(""));
                context.openStackFrame(stackFrameMap);
                var action = expression.makeElaborator().elaborateForUpdate();
                action(context, pul);
                // Applying the list may revalidate the changed trees, according to the module's
                // revalidation mode.
                pul.apply(context, mainModule.getRevalidationMode());
                return pul.getAffectedTrees();
            } catch (XPathException e) {
                // An error already reported is not reported a second time; it is rethrown either
                // way.
                if (!e.hasBeenReported()) {
                    XmlProcessingException err = new XmlProcessingException(e);
                    controller.getErrorReporter().report(err);
                }
                throw;
            } finally {
                controller.closeTraceEpisode();
            }
        }

        /**
         * Execute an updating query, making the results available to a supplied agent
         * which will be called for each top-level tree that is affected by the update
         * (typically either a root or a child node of the root)
         * @param dynamicEnv the XPath dynamic context, containing the focus and all other
         *                   run-time information needed for the query
         * @param agent      this function will be called for each top-level tree that is affected
         *                   by the update
         * @throws XPathException if any dynamic error occurs while evaluating the
         * query, and also if the query is found not to be an updating query.
         */

        public override void runUpdate(DynamicQueryContext dynamicEnv, UpdateAgent agent)
        {
            if (!isUpdating)
            {
                throw new XPathException("Calling runUpdate() on a non-updating query");
            }

            Configuration config = executable.getConfiguration();
            Controller controller = newController(dynamicEnv);
            controller.openTraceEpisode(); // also closed in the finally block
            XPathContextMajor context = initialContext(dynamicEnv, controller);
            try {
                // Same sequence as the other runUpdate overload, except that each affected tree is
                // handed to the agent rather than returned.
                PendingUpdateList pul = config.newPendingUpdateList(getPackageData().getImportedSchema(""));
                context.openStackFrame(stackFrameMap);
                var action = expression.makeElaborator().elaborateForUpdate();
                action(context, pul);
                pul.apply(context, mainModule.getRevalidationMode());
                foreach (MutableNodeInfo m in pul.getAffectedTrees()) {
                    // The agent is called only after every pending update has been applied.
                    agent(m, controller);
                }
            } catch (XPathException e) {
                if (!e.hasBeenReported()) {
                    XmlProcessingException err = new XmlProcessingException(e);
                    controller.getErrorReporter().report(err);
                }
                throw;
            } finally {
                controller.closeTraceEpisode();
            }
        }

        /**
        * Execute the query in "streamed mode".
        * This supports streamable queries, and more general XQueries using the optimization of
        * streaming the principal source document.
        *
        * @param dynamicEnv      The XPath dynamic evaluation context, giving access
        *                        to the source document, parameters, etc
        * @param source   The input stream whose contents will be used as the initial context node
        * @param result   The destination for the result
        * @param outputProperties The serialization properties to use (if not defaulted)
        */
        public override void runStreamed(DynamicQueryContext dynamicEnv, Source source,
                                         Result result, Properties outputProperties)
        {

            // Set only by the constructor when streaming analysis succeeded.
            if (inversion == null)
            {
                throw new XPathException("Query was not compiled for streaming");
            }

            // For a principal source document defined by a query, the prologue (apart from
            // namespace declarations) is ignored.

            Controller controller = newController(dynamicEnv);
            controller.openTraceEpisode(); // also closed in the finally block
            XPathContextMajor context = controller.newXPathContext();

            PipelineConfiguration pipe = controller.makePipelineConfiguration();
            pipe.setHostLanguage(HostLanguage.XQUERY);
            Receiver receiver;
            // A Receiver result is written to directly; any other result is wrapped in a
            // serializer built from the validated output properties.
            if (result is Receiver)
            {
                receiver = (Receiver)result;
            }
            else
            {
                SerializerFactory sf = context.getConfiguration().getSerializerFactory();
                Properties props = validateOutputProperties(controller, outputProperties);
                receiver = sf.getReceiver(result,
                                          new SerializationProperties(props), pipe);
                receiver = ProxyReceiverWithExpandedStreamResult.eliminate(receiver);
            }
            // The receiver must be opened before parsing starts, since events flow to it as the
            // input is read.
            receiver.open();

            WatchManager watchManager = new WatchManager(pipe);
            watchManager.setXPathContext(context);
            watchManager.setOutputter(new ComplexContentOutputter(receiver));
            // A single StreamWatch runs the inverted query against parse events; the
            // ContentDetector feeds those events to the watch manager.
            Watch watch = new StreamWatch(inversion, watchManager, context);
            watchManager.addWatch(watch, true);
            ContentDetector contentDetector = new ContentDetector(watchManager);

            // The stack frame has to be open before any streamed evaluation reads local variables.
            context.openStackFrame(stackFrameMap);

            // If the output stream was supplied by Saxon, we need to close it explicitly

            bool hadOutputStream = result is StreamResult &&
                                   ((StreamResult)result).getOutputStream() == null;

            try {
                Sender.send(source, contentDetector, controller.getConfiguration().getParseOptions());
            } catch (QuitParsingException) {
                // ok
            } catch (XPathException err) {
                controller.reportFatalError(err);
                throw;
            } finally {
                // The trace episode is closed whether parsing succeeds, stops early or fails.
                controller.closeTraceEpisode();
            }

            // Reached only on success or early stop, so the receiver is never closed after a fatal
            // error.
            receiver.close();

            // A stream that was opened for the result's system id rather than supplied by the
            // caller is closed here.
            if (result is StreamResult) {
                closeStreamIfNecessary((StreamResult)result, hadOutputStream);
            }
        }

    }

}
