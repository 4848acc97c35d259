namespace Saxon.Hej.sxpath
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>
    /// A compiled free-standing XPath expression, made by <see cref="XPathEvaluator.createExpression"/>.
    /// Evaluate it in a dynamic context made by one of the createDynamicContext methods. Dynamic errors
    /// are thrown as XPathException with their error codes.
    /// </summary>
    public class XPathExpression
    {
        private readonly IndependentContext env;
        private readonly Expression expression;
        private readonly SlotManager stackFrameMap;
        private readonly int numberOfExternalVariables;

        public XPathExpression(IndependentContext env, Expression expression, SlotManager stackFrameMap, int numberOfExternalVariables)
        {
            this.env = env;
            this.expression = expression;
            this.stackFrameMap = stackFrameMap;
            this.numberOfExternalVariables = numberOfExternalVariables;
        }

        /// <summary>The expression tree.</summary>
        public Expression getInternalExpression() => expression;

        public XPathDynamicContext createDynamicContext() => createDynamicContext(null);

        public XPathDynamicContext createDynamicContext(Item contextItem) =>
            createDynamicContext(new Controller(env.getConfiguration(), env.getExecutable()), contextItem);

        /// <summary>A dynamic context using the given controller, with the context item (or none) and the variables' default values.</summary>
        public XPathDynamicContext createDynamicContext(Controller controller, Item contextItem)
        {
            XPathContextMajor context = controller.newXPathContext();
            context.openStackFrame(stackFrameMap);
            foreach (XPathVariable v in env.getDeclaredVariables())
            {
                if (v.getDefaultValue() != null && v.getLocalSlotNumber() < numberOfExternalVariables)
                {
                    context.setLocalVariable(v.getLocalSlotNumber(), v.getDefaultValue());
                }
            }
            XPathDynamicContext dc = new XPathDynamicContext(env.getRequiredContextItemType(), context, stackFrameMap);
            dc.setContextItem(contextItem);
            return dc;
        }

        /// <summary>The result of the expression, as a list of items.</summary>
        public IList<Item> evaluate(XPathDynamicContext context)
        {
            List<Item> result = new List<Item>();
            run(() =>
            {
                SequenceIterator iter = iterate(context);
                for (Item item; (item = iter.next()) != null;)
                {
                    result.Add(item);
                }
            });
            return result;
        }

        /// <summary>The first item of the result, or null if it is empty.</summary>
        public Item evaluateSingle(XPathDynamicContext context)
        {
            Item first = null;
            run(() =>
            {
                SequenceIterator iter = iterate(context);
                first = iter.next();
                iter.close();
            });
            return first;
        }

        /// <summary>The result of the expression, delivered item by item.</summary>
        public SequenceIterator iterate(XPathDynamicContext context)
        {
            context.checkExternalVariables(numberOfExternalVariables);
            SequenceIterator result = null;
            run(() => result = expression.iterate(context.getXPathContextObject()));
            return result;
        }

        /// <summary>The effective boolean value of the result.</summary>
        public bool effectiveBooleanValue(XPathDynamicContext context)
        {
            context.checkExternalVariables(numberOfExternalVariables);
            bool ebv = false;
            run(() => ebv = expression.effectiveBooleanValue(context.getXPathContextObject()));
            return ebv;
        }

        /// <summary>Run an evaluation step, reporting an error raised inside an iterator as the XPathException it wraps.</summary>
        private static void run(System.Action action)
        {
            try
            {
                action();
            }
            catch (UncheckedXPathException e)
            {
                throw e.getXPathException();
            }
        }
    }
}
