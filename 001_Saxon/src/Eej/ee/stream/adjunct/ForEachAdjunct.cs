using System.Collections.Generic;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.expr.elab;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.@event;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Saxon.Hej.value;
using Configuration = Saxon.Hej.Configuration;

namespace Saxon.Eej.ee.stream.adjunct;


/// <summary>
/// Streaming adjunct for xsl:for-each and other context-switching expressions. It decides
/// streamability and builds either a single watch on the selected nodes or a feed that runs the
/// action once per selected item.
/// </summary>
public class ForEachAdjunct : TransmissionAdjunct,
    FeedMaker
{

    /// <summary>
    /// Set once by setExpression. When true, makeItemFeed returns a buffering feed and skips the
    /// inverted action path.
    /// </summary>
    private bool isBuffering = false;

    /**
     * Set the expression. If the action of an xsl:for-each depends on last(), the selected
     * items have to be buffered.
     */
    public override void setExpression(Expression expression)
    {
        base.setExpression(expression);

        if (expression is ForEach forEach)
        {
            // last() needs the size of the whole selection before the first item is processed, so
            // any action that depends on it forces the selected items to be held.
            isBuffering = (forEach.getActionExpression().getDependencies() & StaticProperty.DEPENDS_ON_LAST) != 0;
        }
    }

    /**
* Get a pattern on which to sit a watch. For example a select expression of root()/products/product would
* indicate a watch on product elements and so forth recursively. However this
* method explicitly ignores any selections based on RootExpression as these are pointless. As this
* indicates the start of a pattern from any root it is ignored.
*/
    public override Pattern? toStreamingPattern(Configuration config)
    {
        // Only path expressions become a pattern. Every other select returns null at the end, and
        // the caller then falls back to watches built from the select expression itself.
        if (getExpression() is SlashExpression)
        {
            SlashExpression expr = (SlashExpression)getExpression();

            Expression leadingSteps = expr.getLeadingSteps();

            if (leadingSteps is RootExpression)
            {
                // "/products/product..” where / = selectExpresssion and products/product = remainder
                return null;
            }

            if (leadingSteps is CurrentGroupCall)
            {
                return null;
            }

            // A function parameter declared absorbing or shallow-descent cannot hold consuming
            // streamed descendants, so the path can still become a pattern. Any other variable
            // reference gives up.
            if (leadingSteps is LocalVariableReference)
            {
                bool consuming = true;
                Binding binding = ((LocalVariableReference)leadingSteps).getBinding();
                if (binding is UserFunctionParameter)
                {
                    FunctionStreamability fs = ((UserFunctionParameter)binding).getFunctionStreamability();
                    if (fs == FunctionStreamability.ABSORBING || fs == FunctionStreamability.SHALLOW_DESCENT)
                    {
                        consuming = false;
                    }
                }
                if (consuming)
                {
                    // For variable references, we don't know if it refers to arbitrary descendants or motionless copies, so we have to skip this case
                    return null;
                }
            }
            else if (leadingSteps is VariableReference)
            {
                // For variable references, we don't know if it refers to arbitrary descendants or motionless copies, so we have to skip this case
                return null;
            }

            // An item-type check on the leading steps is kept as a predicate on the ancestor
            // pattern, so the check still runs against each streamed ancestor.
            Expression? supplementaryPredicate = null;
            if (leadingSteps is ItemChecker)
            {
                ItemType requiredItemType = ((ItemChecker)leadingSteps).getRequiredType();
                leadingSteps = ((ItemChecker)leadingSteps).getBaseExpression();
                if (requiredItemType is AnyXNodeType)
                {
                    // the 'any XDM node' type is really a test that it's an XDM node rather than an atomic value.
                    // This is a no-op: singleton leadingSteps are checked against this at compile time.
                }
                else if (requiredItemType is DocumentNodeType)
                {
                    // For document nodes var/document-node() requires a call to rootOnly() which tests the actual nodes
                    // and since we don't know at this stage whether we have a string value or a node we bomb out.
                    return null;
                }
                else
                {
                    supplementaryPredicate = new InstanceOfExpression(new ContextItemExpression(), SequenceType.zeroOrMore(requiredItemType));
                    ExpressionTool.copyLocationInfo(expr, supplementaryPredicate);
                }
            }
            Expression lastSelectStep = expr.getLastStep();

            Pattern? sourcePattern = Streamability.toStreamingPattern(lastSelectStep, config);
            // An anchor as the upper pattern adds no constraint, so only the base pattern is kept
            // (beneath the predicate, when the last step is filtered).
            if (sourcePattern is AncestorQualifiedPattern && ((AncestorQualifiedPattern)sourcePattern).getUpperPattern() is AnchorPattern)
            {
                sourcePattern = ((AncestorQualifiedPattern)sourcePattern).getBasePattern();
            }
            else if (sourcePattern is BasePatternWithPredicate bp && bp.getBasePattern() is AncestorQualifiedPattern aq && aq.getUpperPattern() is AnchorPattern)
            {
                sourcePattern = new BasePatternWithPredicate(aq.getBasePattern(), bp.getPredicate());
            }

            int relationship;
            try
            {
                // A positional pattern alone selects direct children, so the parent axis is used
                // here instead of the descendant axis.
                if (sourcePattern is SimplePositionalPattern)
                {
                    // Positional patterns used to be assumed to always have
                    // the descendant relationship, like NodeTestPattern and UnionPattern, but this is only true
                    // when the selection consists exclusively of positional patterns.
                    relationship = AxisInfo.PARENT;
                }
                else
                {
                    // This throws for axes that cannot be expressed as a pattern relationship. The
                    // catch below turns that into "no pattern".
                    relationship = PatternMaker.getAxisForPathStep(lastSelectStep);
                }
            }
            catch (XPathException)
            {
                // some axes aren't supported e.g. /collection()/descendant::node()[@street eq "BOWL"]
                return null;
            }

            Pattern? ancestorPattern = Streamability.toStreamingPattern(leadingSteps, config);

            if (ancestorPattern == null || sourcePattern == null)
            {
                return null;
            }

            if (supplementaryPredicate != null)
            {
                ancestorPattern = new BasePatternWithPredicate(ancestorPattern, supplementaryPredicate);
            }

            return new AncestorQualifiedPattern(sourcePattern, ancestorPattern, relationship);

        }
        return null;
    }

    internal Inversion actionInversion = null;

    /// <summary>
    /// Computed once and cached. The forGrouping flag only matters on the first call, and later
    /// calls return the cached result whatever they pass. Null means the action is not consuming
    /// and needs no inversion.
    /// </summary>
    protected internal Inversion getActionInversion(bool forGrouping)
    {
        if (actionInversion == null)
        {
            Expression actionExpression = ((ContextSwitchingExpression)getExpression()).getActionExpression();
            if (Streamability.getSweep(actionExpression) == Sweep.CONSUMING)
            {
                actionInversion = Inversion.invertExpression(actionExpression, forGrouping);
            }

        }
        return actionInversion;
    }

    /// <summary>
    /// Order of preference: first a direct pattern for the whole expression, then a pattern for the
    /// select with a ForEachAction behind it, then a transmission flow, and finally whatever the
    /// select's own adjunct offers.
    /// </summary>
    public override WatchMaker? getWatchMaker(bool forGrouping)
    {
        Configuration config = getConfiguration();
        IList<string> reasons = new List<string>();
        // A whole-expression pattern is only tried outside grouping. Grouping needs the group
        // action, which is reached through the paths below.
        if (forGrouping == false)
        {
            Pattern? selectPattern = StreamingPatternMaker.makeStreamingPattern(getExpression(), config, reasons);
            if (selectPattern != null)
            {
                return (watchManager, output, context) => new Trigger(selectPattern, output, context);
            }
        }
        Expression select = ((ContextSwitchingExpression)getExpression()).getSelectExpression();
        if (Streamability.getPosture(select) == Posture.GROUNDED)
        {
            // this happens when streaming is used only for the sake of Xinclude, and the select expression
            // is something like document('products.xml'). In this case no further watches are required, because
            // the nodes live forever.
            return null;
        }
        else
        {
            Inversion actionInversion = getActionInversion(forGrouping);
            Pattern? selection = StreamingPatternMaker.makeStreamingPattern(select, config, null);
            // The null-forgiving operator assumes every streamable select has an adjunct. If it
            // had none, the later branches would fail.
            StreamingAdjunct sa = StreamingAdjunct.makeStreamingAdjunct(config, select)!;
            if (selection is not null)
            {
                return (watchManager, output, context) =>
                {
                    // A new ForEachAction is built for each watch-maker call, so separate
                    // activations share no per-iteration state. They do share the cached
                    // inversion.
                    ForEachAction nextAction = new ForEachAction(watchManager, getExpression(), output, context);
                    if (actionInversion != null)
                    {
                        nextAction.setInversion(actionInversion);
                    }
                    return new Trigger(selection, nextAction, context);
                };
            }
            else if (sa is TransmissionAdjunct)
            {
                return (watchManager, output, context) =>
                {
                    ForEachAction nextAction = new ForEachAction(watchManager, getExpression(), output, context);
                    if (actionInversion != null)
                    {
                        nextAction.setInversion(actionInversion);
                    }
                    return ((TransmissionAdjunct)sa).makeTransmissionFlow(watchManager, select, nextAction, context);
                };

            }
            else
            {
                // the streaming adjunct may reverse to select expression into a watch and action
                // I don't think we need to invert the action expression as well.
                return sa.getWatchMaker(forGrouping);
            }
        }
    }

    public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed output, XPathContext context)
    {
        if (isBuffering)
        {
            return new BufferingForEachExpressionFeed((ForEach)getExpression(), output, context);
        }
        // The inversion must be attached before the action receives any items.
        Inversion inv = getActionInversion(false); 

        ForEachAction action = new ForEachAction(watchManager, getExpression(), output, context);
        if (getActionInversion(false) != null)
        {
            action.setInversion(inv);
        }
        return action;
    }

    public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons)
    {
        return getStreamability((ContextSwitchingExpression)getExpression(), contextInfo, reasons);
    }

    /**
     * Compute the streamability of a ContextSwitchingExpression, such as xsl:for-each, xsl:apply-templates,
     * xsl:for-each-group, or last()-predicate.
     *
     * @param expression  the expression being tested (for streamability)
     * @param contextInfo information about the context item in the outer expression
     * @param reasons     if non-null, a list to which messages will be appended providing diagnostics in the case where
     *                    the method returns GROUNDED or ROAMING
     * @return A value indicating whether the expression is GROUNDED (that is, streamability analysis
     * is not useful, there is nothing streamable here), ROAMING (streaming can't be done),
     * or CRAWLING (streaming the motion is across a tree structure) or INSPECTION
     * (inspecting a subtree)
     */
    public static PostureAndSweep getStreamability(
        ContextSwitchingExpression expression, ContextItemStaticInfoEE contextInfo, IList<string> reasons)
    {
        Expression select = expression.getSelectExpression();
        Expression action = expression.getActionExpression();

        PostureAndSweep operandPas = Streamability.getStreamability(select, contextInfo, reasons);
        if (operandPas.getPosture() == (Posture.GROUNDED))
        {
            return Streamability.generalStreamabilityRules((Expression)expression, expression.operands(), contextInfo, reasons);
        }
        if (select is SortExpression)
        {
            if (reasons != null)
            {
                reasons.Add("Sorting is not possible during streamed evaluation");
            }
            return PostureAndSweep.ROAMING_AND_FREE_RANGING;
        }
        if (expression is ForEach && ((ForEach)expression).getSeparatorExpression() != null)
        {
            if (reasons != null)
            {
                reasons.Add("Streaming is not supported for xsl:for-each/@separator");
            }
            return PostureAndSweep.ROAMING_AND_FREE_RANGING;
        }

        // The action is analysed with the select as its context item, taking the posture that the
        // select delivers.
        ContextItemStaticInfoEE newInfo = new ContextItemStaticInfoEE(select.getItemType(), false,
            operandPas.getPosture());
        newInfo.setContextSettingExpression(select);
        newInfo.setStrictStreamabilityRules(contextInfo.isStrictStreamabilityRules());

        PostureAndSweep actionPas = Streamability.getStreamability(action, newInfo, reasons);

        if (!(expression is SlashExpression) && operandPas.getPosture() == (Posture.CRAWLING) &&
            actionPas.getSweep() == Sweep.CONSUMING)
        {
            if (reasons != null)
            {
                reasons.Add("Expression " + expression.toShortString() + " is not streamable because the select expression is crawling and the body is consuming");
            }
            return PostureAndSweep.ROAMING_AND_FREE_RANGING;
        }
        Sweep sweep = Streamability.wider(operandPas.getSweep(), actionPas.getSweep());

        // A free-ranging sweep always makes the result roaming. Otherwise the posture is the
        // action's posture.
        PostureAndSweep exprPas = new PostureAndSweep(
                sweep == Sweep.FREE_RANGING ? Posture.ROAMING : actionPas.getPosture(),
                sweep);

        // A roaming path expression can still stream if it converts to a single pattern. In that
        // case it is reported as crawling and consuming.
        if (exprPas.getPosture() == Posture.ROAMING && expression is SlashExpression)
        {
            SlashExpression slashExpression = (SlashExpression)expression;
            if (Streamability.toStreamingPattern(slashExpression, slashExpression.getConfiguration()) != null)
            {
                return new PostureAndSweep(Posture.CRAWLING, Sweep.CONSUMING);
            }
        }
        return exprPas;

    }



}
