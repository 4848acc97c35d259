namespace Saxon.Hej.expr
{
    using Saxon.Hej.trans;

    /// <summary>
    /// A dynamic context that can hold its own stack frame of local variables (for a function or
    /// template call) and the error being handled by a catch.
    /// </summary>
    public class XPathContextMajor : XPathContextMinor
    {
        private XPathException currentException;
        private instruct.ParameterSet localParameters;
        private instruct.ParameterSet tunnelParameters;
        private Component.M currentMode;
        private trans.rules.Rule currentTemplate;
        private sort.GroupIterator currentGroupIterator;
        private sort.MergeGroupingIterator currentMergeGroupIterator;
        private Component currentComponent;
        private str.UnicodeString[] currentRegexGroups;
        private string currentOutputUri;
        private TailCallInfo tailCallInfo;
        private ContextOriginator origin;

        /// <summary>What an instruction in tail position of an xsl:iterate body asks of the loop (xsl:break or xsl:next-iteration).</summary>
        public interface TailCallInfo
        {
        }

        /// <summary>Keeps track of threads started by an execution (for asynchronous result documents) so it can wait for them to finish.</summary>
        public abstract class ThreadManager
        {
            /// <summary>Block until every thread started through this manager has finished.</summary>
            public abstract void waitForChildThreads();
        }

        /// <summary>An outermost context for the controller: no focus, an empty stack frame.</summary>
        public XPathContextMajor(Controller controller)
        {
            this.controller = controller;
            stackFrame = StackFrame.EMPTY;
        }

        /// <summary>A new major context whose caller is the given one, sharing its focus and stack frame.</summary>
        public static XPathContextMajor newContext(XPathContextMinor prev)
        {
            XPathContextMajor c = new XPathContextMajor(prev.getController());
            c.currentIterator = prev.currentIterator;
            c.stackFrame = prev.getStackFrame();
            c.temporaryOutputState = prev.temporaryOutputState;
            c.caller = prev;
            c.localParameters = prev.getLocalParameters();
            c.tunnelParameters = prev.getTunnelParameters();
            c.currentMode = prev.getCurrentMode();
            c.currentTemplate = prev.getCurrentTemplateRule();
            c.currentGroupIterator = prev.getCurrentGroupIterator();
            c.currentMergeGroupIterator = prev.getCurrentMergeGroupIterator();
            c.currentComponent = prev.getCurrentComponent();
            c.currentRegexGroups = prev.getCurrentRegexGroups();
            c.currentOutputUri = prev.getCurrentOutputUri();
            return c;
        }

        /// <summary>
        /// A context for work done in another thread: like newContext, but with a copy of the stack
        /// frame so that variables set by the thread do not disturb the caller's.
        /// </summary>
        public static XPathContextMajor newThreadContext(XPathContextMinor prev)
        {
            XPathContextMajor c = newContext(prev);
            c.stackFrame = prev.getStackFrame().copy();
            return c;
        }

        public override XPathContextMajor newContext() => newContext(this);

        public override XPathContextMajor getMajorContext() => this;

        public void setOrigin(ContextOriginator origin)
        {
            this.origin = origin;
        }

        /// <summary>Give this context a new stack frame with the slots the slot manager allocates.</summary>
        public void openStackFrame(SlotManager map)
        {
            int n = map.getNumberOfVariables();
            stackFrame = new StackFrame(map, n == 0 ? StackFrame.NO_VALUES : new om.Sequence[n]);
        }

        /// <summary>Give this context a new stack frame of the given size, with no slot names.</summary>
        public void openStackFrame(int numberOfVariables)
        {
            stackFrame = new StackFrame(new SlotManager(numberOfVariables), new om.Sequence[numberOfVariables]);
        }

        /// <summary>Give this context a stack frame holding the given values, enlarged to the size the map needs.</summary>
        public void setStackFrame(SlotManager map, om.Sequence[] variables)
        {
            int n = map.getNumberOfVariables();
            if (variables.Length < n)
            {
                om.Sequence[] v = new om.Sequence[n];
                global::System.Array.Copy(variables, v, variables.Length);
                variables = v;
            }
            stackFrame = new StackFrame(map, variables);
        }

        public void setCurrentException(XPathException exception)
        {
            currentException = exception;
        }

        public override XPathException getCurrentException() => currentException ?? base.getCurrentException();

        public override instruct.ParameterSet getLocalParameters() => localParameters;

        public void setLocalParameters(instruct.ParameterSet parameters)
        {
            localParameters = parameters;
        }

        public override instruct.ParameterSet getTunnelParameters() => tunnelParameters;

        public void setTunnelParameters(instruct.ParameterSet parameters)
        {
            tunnelParameters = parameters;
        }

        public override int useLocalParameter(om.StructuredQName name, int slot, bool isTunnel)
        {
            instruct.ParameterSet ps = isTunnel ? tunnelParameters : localParameters;
            int i = ps == null ? -1 : ps.getIndex(name);
            if (i < 0)
            {
                return instruct.ParameterSet.NOT_SUPPLIED;
            }
            setLocalVariable(slot, ps.getValue(i));
            return ps.isTypeChecked(i) ? instruct.ParameterSet.SUPPLIED_AND_CHECKED : instruct.ParameterSet.SUPPLIED;
        }

        public override Component.M getCurrentMode() => currentMode;

        public void setCurrentMode(Component.M mode)
        {
            currentMode = mode;
        }

        public override trans.rules.Rule getCurrentTemplateRule() => currentTemplate;

        public void setCurrentTemplateRule(trans.rules.Rule rule)
        {
            currentTemplate = rule;
        }

        public override sort.GroupIterator getCurrentGroupIterator() => currentGroupIterator;

        public void setCurrentGroupIterator(sort.GroupIterator iterator)
        {
            currentGroupIterator = iterator;
        }

        public override sort.MergeGroupingIterator getCurrentMergeGroupIterator() => currentMergeGroupIterator;

        public void setCurrentMergeGroupIterator(sort.MergeGroupingIterator iterator)
        {
            currentMergeGroupIterator = iterator;
        }

        public override Component getCurrentComponent() => currentComponent;

        public override str.UnicodeString[] getCurrentRegexGroups() => currentRegexGroups;

        public void setCurrentRegexGroups(str.UnicodeString[] groups)
        {
            currentRegexGroups = groups;
        }

        /// <summary>The current output URI set in this context, whatever the temporary output state.</summary>
        internal string getOwnOutputUri() => currentOutputUri;

        public void setCurrentOutputUri(string uri)
        {
            currentOutputUri = uri;
        }

        public void setCurrentComponent(Component component)
        {
            currentComponent = component;
        }

        /// <summary>The request made by an xsl:break or xsl:next-iteration evaluated in this context, or null.</summary>
        public TailCallInfo getTailCallInfo() => tailCallInfo;

        public void requestTailCall(TailCallInfo info)
        {
            tailCallInfo = info;
        }
    }
}
