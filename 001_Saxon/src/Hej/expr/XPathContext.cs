namespace Saxon.Hej.expr
{
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// The dynamic context for evaluating an expression: the focus (current iterator, hence
    /// context item, position and size), the stack frame of local variables, and access to the
    /// controller and configuration of the execution. A minor context changes only the focus;
    /// a major context also has its own stack frame.
    /// </summary>
    public interface XPathContext
    {
        /// <summary>A new major context whose caller is this one; it shares the stack frame until one is opened.</summary>
        XPathContextMajor newContext();

        /// <summary>A new minor context copying this one, for changing the focus.</summary>
        XPathContextMinor newMinorContext();

        /// <summary>A new major context with only the controller of this one: no focus, no variables.</summary>
        XPathContextMajor newCleanContext();

        Controller getController();

        /// <summary>The nearest major context: this one, or the nearest caller that is one.</summary>
        XPathContextMajor getMajorContext();

        ErrorReporter getErrorReporter();

        Configuration getConfiguration();

        NamePool getNamePool();

        XPathContext getCaller();

        void setCaller(XPathContext caller);

        /// <summary>The iterator whose current item is the context item, or null if the focus is absent.</summary>
        FocusIterator getCurrentIterator();

        void setCurrentIterator(FocusIterator iterator);

        /// <summary>Wrap an iterator so that it tracks position, make it the focus, and return it.</summary>
        FocusIterator trackFocus(SequenceIterator iterator);

        /// <summary>The context item, or null if it is absent.</summary>
        Item getContextItem();

        /// <summary>The context size (last()); XPDY0002 if the focus is absent.</summary>
        int getLast();

        /// <summary>True if the context position is the context size; XPDY0002 if the focus is absent.</summary>
        bool isAtLast();

        StackFrame getStackFrame();

        /// <summary>The value of the local variable in the given slot of the current stack frame.</summary>
        Sequence evaluateLocalVariable(int slotNumber);

        void setLocalVariable(int slotNumber, Sequence value);

        /// <summary>The error being handled by the innermost enclosing catch, or null.</summary>
        XPathException getCurrentException();

        /// <summary>Nonzero (the instruction's name code) while output goes to a temporary tree or sequence.</summary>
        int getTemporaryOutputState();

        void setTemporaryOutputState(int temporary);

        DateTimeValue getCurrentDateTime();

        /// <summary>The implicit timezone, in minutes from UTC.</summary>
        int getImplicitTimezone();

        /// <summary>The parameters passed to the current template, or null.</summary>
        ParameterSet getLocalParameters();

        /// <summary>The tunnel parameters in force, or null.</summary>
        ParameterSet getTunnelParameters();

        /// <summary>
        /// Bind the local parameter in the given slot to the value the caller supplied for it, if
        /// any: returns ParameterSet.NOT_SUPPLIED, SUPPLIED, or SUPPLIED_AND_CHECKED.
        /// </summary>
        int useLocalParameter(StructuredQName name, int slot, bool isTunnel);

        /// <summary>The current mode (of xsl:apply-templates with mode="#current"), or null.</summary>
        Component.M getCurrentMode();

        /// <summary>The current template rule, or null if there is none (as inside xsl:for-each).</summary>
        trans.rules.Rule getCurrentTemplateRule();

        /// <summary>The iterator over the groups of the innermost xsl:for-each-group, or null.</summary>
        GroupIterator getCurrentGroupIterator();

        /// <summary>The captured substrings of the current xsl:matching-substring (group 0 the whole match), or null.</summary>
        str.UnicodeString[] getCurrentRegexGroups();

        /// <summary>The current output URI (of the principal result or of the enclosing xsl:result-document), or null where it is absent.</summary>
        string getCurrentOutputUri();

        /// <summary>The iterator over the groups of the innermost xsl:merge, or null.</summary>
        MergeGroupingIterator getCurrentMergeGroupIterator();

        /// <summary>The component being evaluated, or null.</summary>
        Component getCurrentComponent();

        /// <summary>The component that a binding slot of the current component refers to.</summary>
        Component getTargetComponent(int bindingSlot);

        /// <summary>The resolver asked first for resources read by functions such as fn:doc; null if there is none.</summary>
        JJ_ResourceResolver getResourceResolver();
    }
}
