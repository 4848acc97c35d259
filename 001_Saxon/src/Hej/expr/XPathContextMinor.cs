namespace Saxon.Hej.expr
{
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// A dynamic context that differs from its caller only in the focus: it shares the caller's
    /// stack frame, and everything else is taken from the caller.
    /// </summary>
    public class XPathContextMinor : XPathContext
    {
        internal Controller controller;
        public FocusIterator currentIterator;
        internal StackFrame stackFrame;
        internal XPathContext caller;
        /// <summary>
        /// While this is nonzero, getCurrentOutputUri returns null.
        /// </summary>
        internal int temporaryOutputState;

        protected XPathContextMinor()
        {
        }

        public virtual XPathContextMajor newContext() => XPathContextMajor.newContext(this);

        /// <summary>
        /// The new context copies the controller, focus, output state and the stack frame
        /// reference, with this context as caller. Because the frame is shared, local variables set
        /// in either context are seen by both.
        /// </summary>
        public virtual XPathContextMinor newMinorContext()
        {
            XPathContextMinor c = new XPathContextMinor();
            c.controller = controller;
            c.caller = this;
            c.currentIterator = currentIterator;
            c.stackFrame = stackFrame;
            c.temporaryOutputState = temporaryOutputState;
            return c;
        }

        public virtual XPathContextMajor newCleanContext()
        {
            // Only the controller and the caller are set here. The focus and the stack frame are
            // not inherited.
            XPathContextMajor c = new XPathContextMajor(controller);
            c.setCaller(this);
            return c;
        }

        public Controller getController() => controller;

        public virtual XPathContextMajor getMajorContext()
        {
            XPathContext c = caller;
            // The search starts at the caller, not at this context. Some context up the caller
            // chain must be an XPathContextMajor.
            while (!(c is XPathContextMajor))
            {
                c = c.getCaller();
            }
            return (XPathContextMajor)c;
        }

        public ErrorReporter getErrorReporter() => controller.getErrorReporter();

        public Configuration getConfiguration() => controller.getConfiguration();

        public NamePool getNamePool() => controller.getNamePool();

        public XPathContext getCaller() => caller;

        public void setCaller(XPathContext caller)
        {
            this.caller = caller;
        }

        public FocusIterator getCurrentIterator() => currentIterator;

        public void setCurrentIterator(FocusIterator iterator)
        {
            currentIterator = iterator;
        }

        public FocusIterator trackFocus(SequenceIterator iterator)
        {
            // An iterator that already tracks focus is reused, otherwise it is wrapped. Items must
            // then be read through the returned iterator so the focus follows them.
            FocusIterator fit = iterator as FocusIterator ?? new FocusTrackingIterator(iterator);
            currentIterator = fit;
            return fit;
        }

        /// <summary>
        /// This is null when no focus has been set.
        /// </summary>
        public Item getContextItem() => currentIterator?.current();

        public int getLast()
        {
            // Without a focus the context size is undefined, so XPDY0002 is raised rather than
            // returning a value.
            if (currentIterator == null)
            {
                throw new XPathException("The context item is absent, so the context size is undefined", "XPDY0002");
            }
            return currentIterator.getLength();
        }

        public bool isAtLast()
        {
            // This throws XPDY0002 in the same way when there is no focus.
            int last = getLast();
            return currentIterator.position() == last;
        }

        public StackFrame getStackFrame() => stackFrame;

        /// <summary>Give this context a frame of its own if it has the shared empty one, so that values can be pushed on it.</summary>
        public void makeStackFrameMutable()
        {
            // This is a reference comparison, so only the shared EMPTY frame is replaced. The new
            // frame keeps its slot map but starts with NO_VALUES.
            if (stackFrame == StackFrame.EMPTY)
            {
                stackFrame = new StackFrame(stackFrame.getStackFrameMap(), StackFrame.NO_VALUES);
            }
        }

        /// <summary>
        /// There is no bounds check, so the slot number must fit the current frame.
        /// </summary>
        public Sequence evaluateLocalVariable(int slotNumber) => stackFrame.slots[slotNumber];

        public void setLocalVariable(int slotNumber, Sequence value)
        {
            // makeRepeatable is applied because a local variable may be read more than once.
            stackFrame.slots[slotNumber] = value.makeRepeatable();
        }

        /// <summary>
        /// This is null when no context up the chain supplies an exception.
        /// </summary>
        public virtual XPathException getCurrentException() => caller?.getCurrentException();

        public int getTemporaryOutputState() => temporaryOutputState;

        public void setTemporaryOutputState(int temporary)
        {
            temporaryOutputState = temporary;
        }

        public DateTimeValue getCurrentDateTime() => controller.getCurrentDateTime();

        public int getImplicitTimezone() => controller.getImplicitTimezone();

        /// <summary>
        /// Parameters and the state read below come from the major context, because a minor context
        /// holds only focus, frame and output state.
        /// </summary>
        public virtual instruct.ParameterSet getLocalParameters() => getMajorContext().getLocalParameters();

        public virtual instruct.ParameterSet getTunnelParameters() => getMajorContext().getTunnelParameters();

        public virtual int useLocalParameter(StructuredQName name, int slot, bool isTunnel) =>
            getMajorContext().useLocalParameter(name, slot, isTunnel);

        public virtual Component.M getCurrentMode() => getMajorContext().getCurrentMode();

        public virtual trans.rules.Rule getCurrentTemplateRule() => getMajorContext().getCurrentTemplateRule();

        public virtual sort.GroupIterator getCurrentGroupIterator() => getMajorContext().getCurrentGroupIterator();

        public virtual sort.MergeGroupingIterator getCurrentMergeGroupIterator() => getMajorContext().getCurrentMergeGroupIterator();

        public virtual str.UnicodeString[] getCurrentRegexGroups() => getMajorContext().getCurrentRegexGroups();

        /// <summary>
        /// While the temporary output state is nonzero, there is no current output URI.
        /// </summary>
        public string getCurrentOutputUri() => temporaryOutputState != 0 ? null : getMajorContext().getOwnOutputUri();

        public virtual Component getCurrentComponent() => getMajorContext().getCurrentComponent();

        /// <summary>
        /// bindingSlot indexes the component bindings of the current component.
        /// </summary>
        public Component getTargetComponent(int bindingSlot) => getCurrentComponent().getComponentBindings()[bindingSlot].getTarget();

        public JJ_ResourceResolver getResourceResolver() => controller.getResourceResolver();
    }
}
