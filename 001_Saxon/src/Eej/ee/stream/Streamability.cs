using System;
using System.Collections.Generic;
using Saxon.Eej.ee.stream.adjunct;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.pattern;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Saxon.Hej;
using Saxon.Ejava.lang;

namespace Saxon.Eej.ee.stream;

/// <summary>
/// A collection of static methods to do with streamability analysis
/// </summary>
public class Streamability
{

    public Streamability() {}

    /**
 * Get the consuming operand, if there is one
 * @param exp the expression being tested
 * @return the consuming operand, if determinable, or null if no operand is consuming or if more than one
 * operand is potentially consuming
 */

public static Operand getConsumingOperand(Expression exp)
{
    // Returns the first operand that qualifies, in operand order. A later qualifying operand is
    // not checked.
    foreach (Operand o in exp.operands())
    {
        PostureAndSweep pas = getPostureAndSweepIfKnown(o.getChildExpression());
        // Returns null as soon as any operand has no cached analysis, even if an earlier one would
        // have qualified.
        if (pas == null)
        {
            // happens when called from a rule that doesn't globally analyze streamability
            return null;
        }

        if (pas.getSweep() == Sweep.CONSUMING)
        {
            return o;
        }

        // A transmitted operand that carries streamed nodes passes them to the parent, so it
        // counts as consuming even when its own sweep is motionless.
        if (o.getUsage() == OperandUsage.TRANSMISSION && pas.getPosture() != Posture.GROUNDED)
        {
            return o;
        }

        // Absorbing a striding or crawling node reads its whole subtree.
        if (o.getUsage() == OperandUsage.ABSORPTION &&
            isIncrementalPosture(pas.getPosture())) {
            return o;
        }
    }
    return null;
}

/// <summary>Attempt to re-express a quantified expression to make it streamable (if done properly,
/// this will be basically a no-op in a non-streaming environment</summary>
/// <param name="quant">the quantified expression</param>
/// <returns>An expression that does the same job as a "some" expression but in a form that makes streaming
/// easier. May return null if nothing can be done.</returns>
public static Expression? rewriteQuantifiedExpressionAsFilterExpression(QuantifiedExpression quant)
{
    Expression select = quant.getSequence();
    // The action is copied with a fresh rebinding map, so the rewrite below changes only the copy
    // and the quantifier stays intact if null is returned.
    Expression action = quant.getAction().copy(new RebindingMap());
    RetainedStaticContext rsc = quant.getRetainedStaticContext();

    action = replaceVariableReferenceByDot(action, quant);
    if (action != null)
    {
        // "some $x in S satisfies P" becomes exists(S[boolean(P)]). Any other operator is handled
        // as "every", which becomes empty(S[not(P)]).
        if (quant.getOperator() == Token.SOME)
        {

            Expression booleanCall = SystemFunction.makeCall("boolean", rsc, action);
            FilterExpression filterExp = new FilterExpression(select, booleanCall);
            return SystemFunction.makeCall("exists", rsc, filterExp);
        }
        else
        {
            Expression notCall = SystemFunction.makeCall("not", rsc, action);
            FilterExpression filterExp = new FilterExpression(select, notCall);
            return SystemFunction.makeCall("empty", rsc, filterExp);
        }
    }
    return null;
}

  /**
   * * Attempt to re-express a for expression to make it streamable (if done properly, this will be basically a no-op in a non-streaming environment.
   * For an expression "for $x in SEL return EXP", we rewrite it as "for-each(SEL, function($x) EXP)"
   * @param forEx the for expression
   * @return An expression that does the same job as a "for" expression but in a form that makes streaming easier. May return null if nothing can be done.
   */
public static Expression? rewriteForExpressionAsMappingExpression(ForExpression forEx) {
    Expression select = forEx.getSequence();
    // The body is copied so a failed rewrite leaves the original for-expression unchanged.
    Expression action = forEx.getAction().copy(new RebindingMap());
    action = replaceVariableReferenceByDot(action, forEx);
    if (action != null) {
        return new ForEach(select, action);
    }
    return null;
}

/**
 * Replace references to a bound variable by the context item expression ".".
 * The replacement fails if the variable is referenced within an operand that
 * does not have the same focus as its parent.
 *
 * @param test    the expression in which the variable is to be replaced
 * @param binding the binding whose references are to be replaced by ".". Always a Let(In)Expression or ForExpression
 * @return the expression after replacing {@code $a} by ".", or null the replacement cannot be performed
 */

private static Expression replaceVariableReferenceByDot(Expression test, Binding binding)
{
    foreach (Operand o in test.operands())
    {
        // Inside an operand with a different focus, "." would mean another item, so any use of the
        // variable there blocks the rewrite.
        if (!o.hasSameFocus()) {
            if (ExpressionTool.dependsOnVariable(o.getChildExpression(), new Binding[] {binding})) {
                return null;
            }
        }
        // Only a direct child reference is replaced in place. Deeper references are handled by the
        // recursive call on the child, which changes the tree in place.
        if (o.getChildExpression() is LocalVariableReference && ((LocalVariableReference)o.getChildExpression()).getBinding() == binding)
        {
            o.setChildExpression(new ContextItemExpression());
        }
        else if (replaceVariableReferenceByDot(o.getChildExpression(), binding) == null)
        {
            return null;
        }
    }
    return test;
}

    /**
     * Generic routine to set the streamability of an expression based on the
     * streamabilities of its operands and its intrinsic streamability. Operands
     * are grouped into choice groups and sequential groups. In the case of xsl:if
     * and most other cases each operand is in a group of its own. But for constructs
     * such as xsl:choose, which might evaluate any matching condition, the conditions
     * are grouped into a choice group, which means the streamabilities compose
     * differently. Indeed the streamability of xsl:choose might be
     * striding/consuming while that of xsl:if and others is crawling/crawling or
     * STRIDING/MOTIONLESS.
     *
     * @param target      the expression that owns the operands
     * @param operands    the list of all operands of the expression
     * @param contextInfo A ContextItemStaticInfo object containing information
     *                    about the type of the context item selected by an outer xsl:source-document
     *                    instruction, if there is one, rather than about the surrounding context.
     * @param reasons     if not null, used to return a list of reasons why the construct is not streamable
     * @return an object representing the combined streamability analysis
     */

    public static PostureAndSweep generalStreamabilityRules(
            Expression target, IEnumerable<Operand> operands, ContextItemStaticInfoEE contextInfo,
            IList<string> reasons) 
    {
        // Backwards-compatible (version 1.0) code is never streamable, whatever its operands.
        if (target.getRetainedStaticContext().isBackwardsCompatibility()) {
            reasons?.Add("Instructions with effective version='1.0' are not streamable");
            return PostureAndSweep.ROAMING_AND_FREE_RANGING;
        }
        Operand consumingOp = null;
        PostureAndSweep consumingOpExtent = null;
        Sweep choiceSweep = Sweep.MOTIONLESS;
        ISet<Posture> choicePostures = new HashSet<Posture>();

        // for the operand in sequence that causes the focus to change:
        // determine the item type of the context item
        ContextItemStaticInfoEE newContextInfo = null;
        // Call getStreamability first to do this evaluation (a bit of a hack to make sure it's available because
        // the order of evaluation doesn't guarantee this yet; if getStreamability has already been called
        // then this will simply return the result of the previous computation.
        foreach (Operand o in operands) {
            if (o.setsNewFocus()) {
                getStreamability(o.getChildExpression(), contextInfo, reasons);
                newContextInfo = (ContextItemStaticInfoEE) target.getConfiguration().makeContextItemStaticInfo(getItemType(o.getChildExpression(), contextInfo)).withContextSetter(o.getChildExpression());
            }
        }

        bool anyOps = false;
        foreach (Operand o in operands) {
            Expression r = o.getChildExpression();
            anyOps = true;
            OperandUsage use = o.getUsage();
            ContextItemStaticInfoEE activeContext;
            if (o.hasSameFocus()) {
                activeContext = contextInfo;
            } else  {
                if (o.hasSpecialFocusRules()) {
                    activeContext = getCustomStaticInfo(o);
                } else {
                    activeContext = newContextInfo;
                }
            }

            PostureAndSweep ps = getStreamability(r, activeContext, reasons);
            Posture posture = ps.getPosture();
            Sweep sweep = ps.getSweep();
            // A ROAMING posture is treated as free-ranging whatever sweep was reported, so the
            // loop below stops at the first such operand.
            if (sweep == Sweep.FREE_RANGING || posture == Posture.ROAMING) {
                sweep = Sweep.FREE_RANGING;
            } else if (posture != Posture.GROUNDED) {
                // Grounded operands skip this block. They hold no streamed nodes, so their usage
                // cannot raise the sweep.
                ItemType ituType = getItemType(r, activeContext);
                // Treat absorption as inspection if the operand is selecting something other than a document or element node
                if (use == OperandUsage.ABSORPTION && !ituType.getUType().overlaps(UType.DOCUMENT.union(UType.ELEMENT))) {
                    use = OperandUsage.INSPECTION;
                }
                if (use == OperandUsage.NAVIGATION) {
                    if (reasons != null) {
                        reasons.Add(describeOperand(target, o) + " selects streamed nodes in a context that allows arbitrary navigation (line " + o.getChildExpression().getLocation().getLineNumber() + ")");
                    }
                    sweep = Sweep.FREE_RANGING;
                } else if (use == OperandUsage.ABSORPTION) {
                    if (posture == Posture.CLIMBING) {
                        if (reasons != null) {
                            reasons.Add(describeOperand(target, o) + " reads the string value or typed value of a node in climbing posture (line " + o.getChildExpression().getLocation().getLineNumber() + ")");
                        }
                        sweep = Sweep.FREE_RANGING;
                    } else if (posture == Posture.CRAWLING) {
                        // Absorbing the string or typed value of a crawling selection may need
                        // nested nodes to be buffered, so the operand becomes free-ranging.
                        if (reasons != null) {
                            reasons.Add(describeOperand(target, o) + " reads the string value or typed value of a node in crawling posture (line " + o.getChildExpression().getLocation().getLineNumber() + ")");
                        }
                        sweep = Sweep.FREE_RANGING;
                    } else if (posture == Posture.STRIDING) {
                        sweep = Sweep.CONSUMING;
                    }
                }
            }
            if (sweep == Sweep.FREE_RANGING) {
                return new PostureAndSweep(Posture.ROAMING, Sweep.FREE_RANGING);
            }
            // A transmitted streamed operand counts as potentially consuming even with a
            // motionless sweep, because its nodes flow out to the parent. At most one such operand
            // is allowed, and a second one makes the whole expression free-ranging.
            if (sweep == Sweep.CONSUMING || (use == OperandUsage.TRANSMISSION && posture != Posture.GROUNDED)) {
                if (consumingOp != null) {
                    if (reasons != null) {
                        Expression prev = consumingOp.getChildExpression();
                        Expression next = o.getChildExpression();
                        int pline = prev.getLocation().getLineNumber();
                        int nline = next.getLocation().getLineNumber();
                        string plocation;
                        if (pline == nline) {
                            plocation = "{" + prev.toShortString() + "} and {" + next.toShortString() + "}, both on line " + pline;
                        } else {
                            plocation = "{" + prev.toShortString() + "} on line " + pline + ", and {" + next.toShortString() + "} on line " + nline;
                        }
                        // The message says "consuming" only when both operands are known to
                        // consume. Otherwise it says "potentially consuming".
                        if (sweep == Sweep.CONSUMING && getSweep(consumingOp.getChildExpression()) == Sweep.CONSUMING) {
                            reasons.Add("There is more than one consuming operand: " + plocation);
                        } else {
                            reasons.Add("There is more than one potentially consuming operand: " + plocation);
                        }
                    }
                    return new PostureAndSweep(Posture.ROAMING, Sweep.FREE_RANGING);
                }
                // Operands in a choice group are alternatives, so any number of them may consume.
                // Their sweeps are widened and their postures collected instead of being rejected
                // as duplicates.
                if (o.isInChoiceGroup()) {
                    choiceSweep = wider(choiceSweep, sweep);
                    choicePostures.Add(posture);
                } else {
                    // we don't expect to have choice operands following sequence operands normally, but there
                    // are exceptions
                    if (choicePostures.Count != 0) {
                        if (reasons != null) {
                            reasons.Add("There is a consuming operand in a test condition (line " + o.getChildExpression().getLocation().getLineNumber() + "), and another in a previous conditional branch");
                        }
                        return new PostureAndSweep(Posture.ROAMING, Sweep.FREE_RANGING);
                    }
                    consumingOp = o;
                    consumingOpExtent = ps;
                }
            }
        }
        // An expression with no operands is grounded and motionless.
        if (!anyOps) {
            return new PostureAndSweep(Posture.GROUNDED, Sweep.MOTIONLESS);
        }
        // When any choice operand consumed, the choice result wins, and a sequential consumingOp
        // is not checked for repeated evaluation.
        if (choicePostures.Count != 0) {
            return new PostureAndSweep(combinedPosture(choicePostures), choiceSweep);
        }
        if (consumingOp != null) {
            // A consuming operand evaluated more than once would need to read the stream again,
            // which a single pass cannot do.
            if (consumingOp.isEvaluatedRepeatedly()) {
                if (reasons != null) {
                    reasons.Add("A consuming operand is evaluated repeatedly");
                }
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
            OperandUsage use = consumingOp.getUsage();
            // Absorption and inspection reduce the streamed nodes to atomic values or a test, so
            // the parent takes on the sweep but not the posture.
            if (use == OperandUsage.ABSORPTION || use == OperandUsage.INSPECTION) {
                return new PostureAndSweep(Posture.GROUNDED, Sweep.CONSUMING);
            } else {
                return consumingOpExtent;
            }
        } else {
            return new PostureAndSweep(Posture.GROUNDED, Sweep.MOTIONLESS);
        }
    }

    private static ItemType getItemType(Expression exp, ContextItemStaticInfo info) {
        // Under strict rules the type comes from the static U-type inferred from the context
        // item's U-type, not from the expression's full inferred item type.
        if (info.isStrictStreamabilityRules()) {
            return exp.getStaticUType(info.getItemType().getUType()).toItemType();
        } else {
            return exp.getItemType();
        }
    }

    /// <summary>
    /// Returns null for any other parent, which getStreamability would then dereference.
    /// </summary>
    private static ContextItemStaticInfoEE getCustomStaticInfo(Operand o) {
        // Called when setsNewFocus() is false but hasSpecialFocusRules() returns true
        Expression parent = o.getParentExpression();
        // A sort key is evaluated against grounded items of the sorted sequence, so its focus is
        // never streamed.
        if (parent is SortKeyDefinition) {
            ContextItemStaticInfoEE info = new ContextItemStaticInfoEE(parent.getItemType());
            info.setContextPostureGrounded();
            return info;
        }
        // The document read by xsl:source-document provides a fresh document focus. It is marked
        // grounded here so the outer streamed context does not apply.
        if (parent is SourceDocument) {
            ContextItemStaticInfoEE info = new ContextItemStaticInfoEE(NodeKindType.DOCUMENT);
            info.setContextPostureGrounded();
            return info;
        }
        return null;
    }

    private static string describeOperand(Expression target, Operand o) {
        // A let variable whose name starts with "current" whose operand is "." is how current() is
        // bound, so the message names the function the user wrote.
        if (o.getChildExpression() is ContextItemExpression && target is LetExpression && ((LetExpression)target).getVariableQName().getLocalPart().StartsWith("current")) {
            return "The current() function";
        } else {
            return "Operand {" + o.getChildExpression().toShortString() + "} of {" + target.toShortString() + "}";
        }
    }

    /**
     * Determine whether a node type is childless (that is, whether it cannot have child nodes)
     *
     * @param type the item type to be tested
     * @return true if the type cannot include document or element nodes
     */

    public static bool isChildlessNodeKind(ItemType type) {
        // Only document and element nodes can have children. This is true even for a type that
        // mixes in other kinds, as long as one of these is possible.
        return !type.getUType().overlaps(UType.PARENT_NODE_KINDS);
    }

    /**
     * Get a pattern that matches the same nodes as this expression, if allowed by streamability rules
     *
     * @param expr The expression that might be converted to a pattern. This routine only deals with expressions that
     * have already been verified as streamable.
     * @param config The Saxon configuration
     * @return The pattern equivalent to the supplied expression
     */

    public static Pattern toStreamingPattern(Expression expr, Configuration config) {
        // Instructions are never turned into patterns, so null is returned.
        if (expr is Instruction) {
            return null;
        }
        Pattern p = StreamingAdjunct.makeStreamingAdjunct(config, expr).toStreamingPattern(config);
        if (p != null) {
            // A pattern used for streaming is marked not recoverable, so match errors are not
            // suppressed.
            p.setRecoverable(false);
        }
        return p;
    }

    /**
     * Determine the streamability of a given expression
     * @param exp the expression being tested
     * @param contextInfo information about the type of the context item for free-ranging constructs
     * @param reasons if not null, used to return a list of reasons why the construct doesn't satisfy the cylindrical rules
     * @return the posture and sweep of the expression
     */

    public static PostureAndSweep getStreamability(Expression exp, ContextItemStaticInfoEE contextInfo, IList<string> reasons) {
        // The result is cached on the expression under "P+S", so each expression is analysed at
        // most once, and later calls return the first result even when they pass a different
        // context or reasons list.
        PostureAndSweep ps = (PostureAndSweep) exp.getExtraProperty("P+S");
        if (ps == null) {
            if (exp is Pattern) {
                // A pattern is acceptable when the context is grounded or the pattern never moves
                // past the node it tests. Otherwise the whole expression becomes free-ranging.
                if (contextInfo.getContextItemPosture() == Posture.GROUNDED || ((Pattern)exp).isMotionless()) {
                    ps = PostureAndSweep.GROUNDED_AND_MOTIONLESS;
                } else {
                    if (reasons != null) {
                        reasons.Add("The pattern " + exp.toShortString() + " is not motionless");
                    }
                    ps = PostureAndSweep.ROAMING_AND_FREE_RANGING;
                }
            } else if (exp.isCallOn(typeof(AccumulatorFn.AccumulatorAfter))) {
                Sweep sweep = computeAccumulatorAfterSweep((SystemFunctionCall)exp, contextInfo, reasons);
                ps = new PostureAndSweep(Posture.GROUNDED, sweep);
            } else {
                ps = StreamingAdjunct.makeStreamingAdjunct(exp.getConfiguration(), exp).computeStreamability(contextInfo, reasons);
            }
            exp.setExtraProperty("P+S", ps);
        }
        return ps;
    }

    /**
     * Get the posture of this expression, that is the streamability prior to an inversion
     * @param exp the expression in question
     * @return the posture, which must already have been computed
     */

    public static Posture getPosture(Expression exp) {
        PostureAndSweep ps = getPostureAndSweepIfKnown(exp);
        if (ps != null) {
            return ps.getPosture();
        } else {
            throw new IllegalStateException("getPosture() called when streamability has not yet been computed");
        }
    }

    /**
     * Get the sweep of this expression, that is the streamability after an inversion.
     * @param exp the expression in question
     * @return the sweep, which must already have been computed
     */

    public static Sweep getSweep(Expression exp) {
        PostureAndSweep ps = getPostureAndSweepIfKnown(exp);
        if (ps != null) {
            return ps.getSweep();
        } else {
            throw new IllegalStateException(exp.GetType().Name + ".getSweep() called when streamability has not yet been computed");
        }
    }

    /**
     * Get a (POSTURE, SWEEP) pair representing the streaming characteristics of this expression if they
     * have been calculated and saved
     *
     * @param exp the expression in question
     * @return a (POSTURE, SWEEP) pair or null if the streaming characteristics are not yet known
     */

    public static PostureAndSweep getPostureAndSweepIfKnown(Expression exp) {
        return (PostureAndSweep) exp.getExtraProperty("P+S");
    }

    public static void setPostureAndSweep(Expression exp, PostureAndSweep ps) {
        exp.setExtraProperty("P+S", ps);
    }

    public static Sweep computeAccumulatorAfterSweep(SystemFunctionCall call, ContextItemStaticInfoEE contextInfo, IList<string> reasons) {
        bool strictRules = contextInfo.isStrictStreamabilityRules();
        Sweep argSweep = getStreamability(call.getArg(0), contextInfo, reasons).getSweep();
        // The argument must be motionless, because its accumulator name is needed before any input
        // is read.
        if (argSweep != Sweep.MOTIONLESS) {
            reasons?.Add("First argument of accumulator-after() is " + argSweep);
            return Sweep.FREE_RANGING;
        }
        if (contextInfo.getContextItemPosture() == Posture.GROUNDED) {
            // not currently in streaming mode, so rules do not apply
            return Sweep.MOTIONLESS;
        }
        // When the context cannot be a document or element, there are no descendants whose end
        // must be awaited.
        if (contextInfo.getItemType().getUType().intersection(UType.PARENT_NODE_KINDS).Equals(UType.VOID)) {
            return Sweep.MOTIONLESS;
        }
        // check for call on accumulator-after() within xsl:attribute
        AccumulatorFn.Phase phase = contextInfo.getAccumulatorPhase();
        // In the BEFORE phase, the post-descent value cannot be reached in a forward pass.
        if (phase == AccumulatorFn.Phase.BEFORE) {
            return Sweep.FREE_RANGING;
        }
        if (phase == AccumulatorFn.Phase.END) {
            // not currently in streaming mode, so rules do not apply
            return Sweep.MOTIONLESS;
        }
        Expression a = ExpressionTool.getFocusSettingContainer(call);
        if (a != null) {
            Expression instruction = call.getParentExpression();
            // check for xsl:attribute and xsl:namespace
            while (instruction != null && !(instruction is Instruction)) {
                instruction = instruction.getParentExpression();
            }
            // If the nearest instruction has a different focus container from the call, the call
            // is not evaluated with the instruction's streamed focus.
            if (instruction != null && a != ExpressionTool.getFocusSettingContainer(instruction)) {
                // i.e. the call is nested within saxon:sequence, within the select= attribute of
                // xsl:attribute or xsl:namespace, within a filter expression that's not streamable,
                // etc.
                reasons?.Add("Call on accumulator-after() has different focus from containing instruction");
                return Sweep.FREE_RANGING;
            }
        }
        // Walk up through the ancestors, looking for a consuming sibling operand that comes before
        // the current branch. If one is found, the subtree has already been read, so the
        // after-value is available without consuming.
        Expression exp = call;
        bool consumptionPrior = false;
        while (exp != null) {
            Expression parent = exp.getParentExpression();
            // Under strict rules only instruction-level siblings count as prior consumption.
            if (strictRules && !exp.isInstruction()) {
                // check for streamed consumption only in instructions
                exp = parent;
                continue;
            }
            if (parent != null) {
                foreach (Operand o in parent.operands()) {
                    if (o.getChildExpression() == exp) {
                        break;
                    }
                    if (getStreamability(o.getChildExpression(), contextInfo, reasons).getSweep() == Sweep.CONSUMING) {
                        consumptionPrior = true;
                        break;
                    }
                }
            }
            if (consumptionPrior) {
                break;
            }
            exp = parent;
        }
        if (!consumptionPrior) {
            reasons?.Add("A call to accumulator-after() is consuming when there are no preceding consuming instructions");
            // When nothing earlier consumed the subtree, the call itself must read to the node's
            // end, so it counts as consuming. A reason is still recorded here.
            return Sweep.CONSUMING;
        }
        return Sweep.MOTIONLESS;
    }

    /**
     * Find the wider of two extents/streamabilities
     *
     * currently defined as FREE_RANGING&gt;CONSUMING&gt;MOTIONLESS
     *
     * @param a a streamability/extent value
     * @param b a streamability/extent value
     * @return the wider of the two values
     */

    public static Sweep wider(Sweep a, Sweep b) {
        // The order is FREE_RANGING > CONSUMING > MOTIONLESS. Any other Sweep value is rejected.
        switch (a) {
            case Sweep.FREE_RANGING:
                return a;
            case Sweep.CONSUMING:
                return b == Sweep.FREE_RANGING ? b : a;
            case Sweep.MOTIONLESS:
                return b;
            default:
                throw new IllegalArgumentException();
        }
    }

    /**
     * Ask whether an expression has an incremental posture - that is STRIDING or CRAWLING
     *
     * @param posture the posture to be tested
     * @return true if the expression is incremental
     */

    public static bool isIncrementalPosture(Posture posture) {
        return posture == Posture.STRIDING || posture == Posture.CRAWLING;
    }

    /**
     * If a choice contains multiple postures compute the composite posture
     * @param postures a nonempty set of postures (choice options)
     * @return the combined posture
     */

    public static Posture combinedPosture(ISet<Posture> postures) {
        // ROAMING dominates every mix of postures. An empty set gives GROUNDED.
        if (postures.Contains(Posture.ROAMING)) {
            return Posture.ROAMING;
        }
        if (postures.Count == 0) {
            return Posture.GROUNDED;
        }
        // CLIMBING or STRIDING mixed only with GROUNDED keeps its posture. For example, {STRIDING,
        // GROUNDED} gives STRIDING.
        if (postures.Contains(Posture.GROUNDED) && postures.Count == 1) {
            return Posture.GROUNDED;
        }
        if (postures.Contains(Posture.CLIMBING)) {
            if (postures.Count == 1) {
                return Posture.CLIMBING;
            }
            if (postures.Count == 2 && postures.Contains(Posture.GROUNDED)) {
                return Posture.CLIMBING;
            }
        }
        if (postures.Contains(Posture.STRIDING)) {
            if (postures.Count == 1) {
                return Posture.STRIDING;
            }
            if (postures.Count == 2 && postures.Contains(Posture.GROUNDED)) {
                return Posture.STRIDING;
            }
        }
        // CRAWLING absorbs any mix that includes it and has no CLIMBING. For example, {CRAWLING,
        // STRIDING} gives CRAWLING. Any other mix gives ROAMING.
        if (postures.Contains(Posture.CRAWLING) && !postures.Contains(Posture.CLIMBING)) {
            return Posture.CRAWLING;
        }
        return Posture.ROAMING;
    }


}
