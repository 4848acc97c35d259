using System;
using System.Collections.Generic;
using System.Linq;
using Saxon.Hej.expr;
using Saxon.Hej.expr.elab;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.optim;

/// <summary>
/// Switch expression: XQuery 3.0 syntax
/// switch ( data_expr ) case_clause+ "default" return_expr
/// (EXPERIMENTAL - does not yet handle node types correctly in indexing)
/// </summary>

public class SwitchExpression : Expression, ConditionalInstruction
{

    /// <summary>
    /// The subject is absorbed as a single atomic value, and it is evaluated once per switch
    /// evaluation to select an action.
    /// </summary>
    public static readonly OperandRole SUBJECT = new OperandRole(0, OperandUsage.ABSORPTION, SequenceType.SINGLE_ATOMIC);

    private readonly Operand subjectOp;
    /// <summary>
    /// Maps each case key to an index in actions. Several keys can share one index when their case
    /// clauses share the same action.
    /// </summary>
    private readonly IDictionary<AtomicMatchKey, int> map;
    private readonly IList<Operand> actions;
    private IDictionary<AtomicMatchKey, AtomicValue> originalValues;
    private readonly StringCollator collation;
    private readonly Operand defaultActionOp;
    private bool _isInstruction;

    /// <summary>
    /// Create a switch expression
    /// </summary>
    /// <param name="switchCaseInfo">Information about the switch expression</param>

    public SwitchExpression(/*@NotNull*/ SwitchCaseInfo switchCaseInfo)
    {
        this.originalValues = switchCaseInfo.originalValues;
        subjectOp = new Operand(this, switchCaseInfo.commonlhs, SUBJECT);
        // Actions are deduplicated by reference identity, so keys that map to the same Expression
        // object share one operand. Finding an action is a linear scan, quadratic in the number of
        // distinct actions.
        map = new Dictionary<AtomicMatchKey, int>(switchCaseInfo.index.Count);
        actions = new List<Operand>(switchCaseInfo.index.Count);
        foreach (KeyValuePair<AtomicMatchKey, Expression> entry in switchCaseInfo.index)
        {
            Expression action = entry.Value;
            int found = -1;
            for (int j = 0; j < actions.Count; j++)
            {
                if (actions[j].getChildExpression() == action)
                {
                    found = j;
                }
            }
            if (found == -1)
            {
                found = actions.Count;
                actions.Add(new Operand(this, action, Choose.CHOICE_ACTION));
            }
            // found is either the index of the existing identical action or the index of the newly
            // appended one.
            MapUtils.Put(map, entry.Key, found);
        }
        defaultActionOp = new Operand(this, switchCaseInfo.defaultAction, Choose.CHOICE_ACTION);
        collation = switchCaseInfo.collation;
    }

    /// <summary>
    /// Private constructor used by copy()
    /// </summary>
    /// <param name="commonlhs">The left-hand-side (conditional) operand of the <c>switch</c></param>
    /// <param name="cases">The set of cases</param>
    /// <param name="actions">The set of actions</param>
    /// <param name="otherwise">The otherwise (default) action</param>
    /// <param name="collation">The collation to be used</param>

    private SwitchExpression(Expression commonlhs, IDictionary<AtomicMatchKey, int> cases, IList<Operand> actions, Expression otherwise, StringCollator collation)
    {
        subjectOp = new Operand(this, commonlhs, SUBJECT);
        // The case map is copied, not shared, so changes to one expression's map do not affect
        // another.
        this.map = new Dictionary<AtomicMatchKey, int>(cases);
        this.actions = new List<Operand>(actions.Count);
        foreach (Operand o in actions)
        {
            // Each action is copied again here, with a fresh RebindingMap.
            this.actions.Add(new Operand(this, o.getChildExpression().copy(new RebindingMap()), OperandRole.SAME_FOCUS_ACTION));
        }
        defaultActionOp = new Operand(this, otherwise, OperandRole.SAME_FOCUS_ACTION);
        this.collation = collation;
    }

    public void setInstruction(bool inst)
    {
        _isInstruction = inst;
    }


    public override bool isInstruction()
    {
        return _isInstruction;
    }


    /// <summary>
    /// Get the subject expression (the conditional operand)
    /// </summary>
    /// <returns>the subject expression</returns>

    public Expression getSubjectExpression()
    {
        return subjectOp.getChildExpression();
    }

    /// <summary>
    /// Get the case map (map from key values to array indexes in the action array)
    /// </summary>
    /// <returns>the case map</returns>

    public IDictionary<AtomicMatchKey, int> getCaseMap()
    {
        return map;
    }

    /// <summary>
    /// Get the otherwise action (expression to be evaluated if no other condition succeeds)
    /// </summary>
    /// <returns>the otherwise expression</returns>

    public Expression getOtherwiseExpression()
    {
        return defaultActionOp.getChildExpression();
    }


    /// <summary>
    /// Get one of the actions (cases other than the default case)
    /// </summary>
    /// <param name="index">the index of the requested action</param>
    /// <returns>the expression representing the requested action</returns>
    public Operand getAction(int index)
    {
        return actions[index];
    }

    /// <summary>
    /// Get all the actions (cases other than the default case)
    /// </summary>
    /// <returns>a list of expressions</returns>

    public IList<Operand> getActions()
    {
        return actions;
    }

    /// <summary>
    /// Get the default action operand
    /// </summary>
    /// <returns>the operand representing the default action, that is, the "otherwise" part</returns>

    public Operand getOtherwiseOperand()
    {
        return defaultActionOp;
    }

    /// <summary>
    /// Get the operands of the SwitchExpression
    /// </summary>
    /// <returns>an iterator over the operands</returns>

    public override IEnumerable<Operand> operands()
    {
        // The order is subject, then default, then the case actions. Callers that walk operands
        // positionally depend on this order.
        List<Operand> list = new List<Operand>();
        list.Add(subjectOp);
        list.Add(defaultActionOp);
        ListUtils.AddAll(list, actions);
        return list;
    }

    /// <summary>
    /// Get the collation to be used for comparing options
    /// </summary>
    /// <returns>the collator</returns>

    public StringCollator getCollation()
    {
        return collation;
    }

    /// <summary>
    /// Get the static cardinality of the expression
    /// </summary>
    /// <returns>the computed cardinality</returns>
    protected internal override int computeCardinality()
    {
        // The result's cardinality is the union of the default action and every case action. The
        // loop stops early once the value reaches 57344, since further unions leave it unchanged.
        int card = getOtherwiseExpression().getCardinality();
        foreach (Operand o in actions)
        {
            card = Cardinality.union(card, o.getChildExpression().getCardinality());
            if (card == 57344)
            {
                return card;
            }
        }
        return card;
    }

    /// <summary>
    /// Ask whether it is worth extracting non-local subexpressions from this expression.
    /// For most expressions the answer is yes, but it isn't helpful for expressions that
    /// are smaller than the chunks that are extracted. Examples are: "div"; "||" (string concatenation);
    /// maybe, a projection expression such as "@x".
    /// </summary>
    /// <returns>true if subexpressions should be extracted in loops; false if not.</returns>
    public override bool allowExtractingCommonSubexpressions()
    {
        return false;
    }

    /// <summary>
    /// Copy an expression. This makes a deep copy.
    /// </summary>
    /// <param name="rebindings">Variables that need to be re-bound</param>
    /// <returns>the copy of the original expression</returns>
    public override Expression copy(RebindingMap rebindings)
    {
        IList<Operand> a2 = new List<Operand>();
        foreach (Operand o in actions)
        {
            a2.Add(new Operand(this, o.getChildExpression().copy(rebindings), Choose.CHOICE_ACTION));
        }
        // The subject and default are copied with the caller's rebindings, while map is passed in
        // and copied again by the constructor.
        SwitchExpression se2 = new SwitchExpression((getSubjectExpression().copy(rebindings)), map, a2, getOtherwiseExpression().copy(rebindings), collation);
        // originalValues is shared with the copy rather than duplicated, because it is used only
        // to show keys in export.
        se2.originalValues = originalValues;
        return se2;
    }

    /// <summary>
    /// Diagnostic print of expression structure
    /// </summary>
    /// <param name="out">the expression presenter used to display the structure</param>
    public override void export(ExpressionPresenter @out)
    {
        @out.startElement("switch", this);
        // The collation is emitted only when it differs from the codepoint collation, which is the
        // implied default.
        if (collation != CodepointCollator.getInstance())
        {
            @out.emitAttribute("coll", collation.getCollationURI());
        }
        @out.setChildRole("value");
        getSubjectExpression().export(@out);

        foreach (AtomicMatchKey key in MapUtils.KeySet(map))
        {
            @out.startElement("case", this);
            // Each case is exported using its original literal value, because the match key may be
            // in a normalised form.
            Literal.exportAtomicValue(MapUtils.Get(originalValues, key), @out);
            int a = MapUtils.Get(map, key);
            actions[a].getChildExpression().export(@out);
                @out.endElement();
        }

        @out.setChildRole("default");
        getOtherwiseExpression().export(@out);

        @out.endElement();
    }

    /// <summary>
    /// Get the item type of the items returned by evaluating this instruction
    /// </summary>
    /// <returns>the static item type of the instruction</returns>
    public override ItemType getItemType()
    {
        // The item type is the common supertype of the default and all case actions.
        ItemType it = getOtherwiseExpression().getItemType();
        TypeHierarchy th = getConfiguration().getTypeHierarchy();
        foreach (Operand o in actions)
        {
            Expression e = o.getChildExpression();
            it = Saxon.Hej.type.Type.getCommonSuperType(it, e.getItemType(), th);
        }
        return it;
    }

    /// <summary>
    /// Callback from UnorderedExpression to mark the result unordered
    /// </summary>
    /// <param name="retainAllNodes">If true, all input nodes are returned in the output; if false, only one
    /// representative of a set of nodes is returned</param>
    /// <param name="forStreaming">set to true if optimizing for streamed evaluation</param>
    /// <returns>the expression after optimization</returns>
    public override Expression unordered(bool retainAllNodes, bool forStreaming)
    {
        foreach (Operand o in actions)
        {
            Expression e2 = o.getChildExpression().unordered(retainAllNodes, forStreaming);
            if (e2 != o.getChildExpression())
            {
                o.setChildExpression(e2);
            }
        }
        // The default action is always replaced, while case actions are replaced only when they
        // change.
        defaultActionOp.setChildExpression(getOtherwiseExpression().unordered(retainAllNodes, forStreaming));
        return this;
    }

    /// <summary>
    /// Evaluate as an expression.
    /// </summary>
    /// <param name="context">The evaluation context</param>
    public override /*@Nullable*/ Item evaluateItem(XPathContext context)
    {
        return makeElaborator().elaborateForItem()(context);

    }

    public int getIndex(AtomicMatchKey key)
    {
        // Returns -1 when the key is absent, and every evaluator treats that as the signal to run
        // the default action.
        return MapUtils.GetOrDefault(map, key, -1);
    }

    public override SequenceIterator iterate(XPathContext context)
    {
        return makeElaborator().elaborateForPull()(context);
    }

    /// <summary>
    /// Callback from Evaluate to handle a tail expression
    /// </summary>
    /// <param name="output">the destination for the result</param>
    /// <param name="context">the XPath dynamic evaluation context</param>
    public override void process(Outputter output, XPathContext context)
    {
        Expression.dispatchTailCall(makeElaborator().elaborateForPush()(output, context));
    }

    /// <summary>
    /// Get the evaluation methods implemented natively by this expression
    /// </summary>
    /// <returns>the implemented evaluation methods, as a set of bit flags</returns>
    public override int getImplementationMethod()
    {
        // A bit set of the evaluation methods implemented natively; the three elaborators below
        // provide item, pull and push evaluation.
        return EVALUATE_METHOD | ITERATE_METHOD | PROCESS_METHOD;
    }

    public override String getExpressionName()
    {
        return "switch";
    }

    public override String getStreamerName()
    {
        return "SwitchExpression";
    }

    public override Elaborator getElaborator()
    {
        return new SwitchExprElaborator();
    }

    public class SwitchCaseInfo
    {
        /// <summary>
        /// The left-hand operand of each case (which must all be identical)
        /// </summary>
        public Expression commonlhs;
        /// <summary>
        /// The type of the atomic values (in the static case)
        /// </summary>
        public BuiltInAtomicType commontype;
        /// <summary>
        /// A mapping from XPath match key to the corresponding action
        /// </summary>
        public Dictionary<AtomicMatchKey, Expression> index = new Dictionary<AtomicMatchKey, Expression>();
        /// <summary>
        /// A mapping from XPath match key to the original value (for diagnostics)
        /// </summary>
        public Dictionary<AtomicMatchKey, AtomicValue> originalValues = new Dictionary<AtomicMatchKey, AtomicValue>();
        /// <summary>
        /// A list of the literal values being indexed (the RHS of each case)
        /// </summary>
        public IList<AtomicValue> values = new List<AtomicValue>();
        /// <summary>
        /// A list of the associated actions
        /// </summary>
        public IList<Expression> actions = new List<Expression>();
        /// <summary>
        /// The collation of the switch expression
        /// </summary>
        public StringCollator collation;
        /// <summary>
        /// The default action of the switch expression if none of the "when" values matches.
        /// </summary>
        public Expression defaultAction;

        /// <summary>
        /// Construct a map that takes each literal value and returns the corresponding
        /// action expression.
        ///
        /// </summary>
        /// <returns>true if the action succeeds; false if it aborts because the literal values
        /// are not homogeneous.</returns>
        public bool makeIndex()
        {

            // If a value occurs more than once, the first case that uses it wins and later
            // duplicates are ignored. Any key that cannot be computed abandons indexing entirely.
            for (int i = 0; i < values.Count; i++)
            {
                AtomicValue value = values[i];
                Expression action = actions[i];
                try
                {
                    // The key is computed with no known timezone, so values that need the implicit
                    // timezone cause the exception and indexing fails.
                    AtomicMatchKey key = value.getXPathMatchKey(collation, CalendarValue.MISSING_TIMEZONE, 31);

                    if (key == null)
                    {
                        return false;
                    }
                    // This tests whether the key is already present, so that only its first
                    // occurrence is recorded.
                    if (MapUtils.Get(index, key) == null)
                    {
                        MapUtils.Put(index, key, action);
                        MapUtils.Put(originalValues, key, value);
                    }
                }
                catch (NoDynamicContextException)
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Elaborator for a switch expression
    /// </summary>
    public class SwitchExprElaborator : PullElaborator
    {
        /// <summary>
        /// Elaborate (that is, prepare for evaluation) for pull mode
        /// </summary>
        /// <returns>a pull iterator over the result sequence of the expression</returns>
        public override PullEvaluator elaborateForPull()
        {
            // All sub-evaluators are prepared once. The returned closure only evaluates the
            // subject and dispatches to one branch.
            SwitchExpression expr = (SwitchExpression)getExpression();
            ItemEvaluator subjectEvaluator = expr.getSubjectExpression().makeElaborator().elaborateForItem();
            IList<PullEvaluator> actionEvaluators = new List<PullEvaluator>(expr.getActions().Count);
            foreach (Operand o in expr.getActions()) {
                actionEvaluators.Add(o.getChildExpression().makeElaborator().elaborateForPull());
            }
            PullEvaluator otherwiseEvaluator = expr.getOtherwiseExpression().makeElaborator().elaborateForPull();

            return context => {
                AtomicValue value = (AtomicValue)subjectEvaluator(context);
                // An empty subject selects the default action.
                if (value == null) {
                    return otherwiseEvaluator(context);
                }
                // The evaluation key uses the dynamic implicit timezone, while the index keys were
                // built with a missing timezone.
                AtomicMatchKey key = value.getXPathMatchKey(expr.getCollation(), context.getImplicitTimezone(), 31);
                int index = expr.getIndex(key);
                if (index == -1) {
                    return otherwiseEvaluator(context);
                }
                return actionEvaluators[index](context);
            };
        }

        /// <summary>
        /// Elaborate (that is, prepare for evaluation) for item-at-a-time mode
        /// </summary>
        /// <returns>an evaluator delivering the single item result of the expression</returns>
        public override ItemEvaluator elaborateForItem()
        {
            SwitchExpression expr = (SwitchExpression)getExpression();
            ItemEvaluator subjectEvaluator = expr.getSubjectExpression().makeElaborator().elaborateForItem();
            IList<ItemEvaluator> actionEvaluators = new List<ItemEvaluator>(expr.getActions().Count);
            foreach (Operand o in expr.getActions())
            {
                actionEvaluators.Add(o.getChildExpression().makeElaborator().elaborateForItem());
            }
            ItemEvaluator otherwiseEvaluator = expr.getOtherwiseExpression().makeElaborator().elaborateForItem();

            return context => {
                AtomicValue value = (AtomicValue)subjectEvaluator(context);
                if (value == null) {
                    return otherwiseEvaluator(context);
                }
                AtomicMatchKey key = value.getXPathMatchKey(expr.getCollation(), context.getImplicitTimezone(), 31);
                int index = expr.getIndex(key);
                if (index == -1) {
                    return otherwiseEvaluator(context);
                }
                return actionEvaluators[index](context);
            };
        }

        /// <summary>
        /// Elaborate (that is, prepare for evaluation) for push mode
        /// </summary>
        /// <returns>an evaluator that writes the result of the expression to an output destination</returns>
        public override PushEvaluator elaborateForPush()
        {
            SwitchExpression expr = (SwitchExpression)getExpression();
            ItemEvaluator subjectEvaluator = expr.getSubjectExpression().makeElaborator().elaborateForItem();
            IList<PushEvaluator> actionEvaluators = new List<PushEvaluator>(expr.getActions().Count);
            foreach (Operand o in expr.getActions()) {
                actionEvaluators.Add(o.getChildExpression().makeElaborator().elaborateForPush());
            }
            PushEvaluator otherwiseEvaluator = expr.getOtherwiseExpression().makeElaborator().elaborateForPush();

            return (@out, context) => {
                AtomicValue value = (AtomicValue)subjectEvaluator(context);
                if (value == null) {
                    return otherwiseEvaluator(@out, context);
                }
                AtomicMatchKey key = value.getXPathMatchKey(expr.getCollation(), context.getImplicitTimezone(), 31);
                int index = expr.getIndex(key);
                if (index == -1) {
                    return otherwiseEvaluator(@out, context);
                }
                return actionEvaluators[index](@out, context);
            };
        }
    }
}
