namespace Saxon.Hej.expr
{
    using System;
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// The abstract base of every node in a compiled expression tree. A subclass supplies its
    /// operands, its static type and cardinality, a copy method, and at least one of the
    /// evaluation methods (evaluateItem, iterate or process); the others default to it.
    /// Static properties (cardinality, dependencies, special properties) are computed on first
    /// request and cached until the expression or one of its operands changes.
    /// </summary>
    public abstract class Expression : trace.Traceable
    {
        public const int EVALUATE_METHOD = 1;
        public const int ITERATE_METHOD = 2;
        public const int PROCESS_METHOD = 4;
        /// <summary>Evaluated by computing a pending update list (XQuery Update).</summary>
        public const int UPDATE_METHOD = 8;

        protected int staticProperties = -1;
        private Location location = Loc.NONE;
        private Expression parentExpression;
        private int cachedHashCode = -1;
        private Dictionary<string, object> extraProperties;
        private double cost = -1;
        private RetainedStaticContext retainedStaticContext;
        private int evaluationMethod;

        /// <summary>A name for the kind of expression, used in diagnostics and exported plans.</summary>
        public virtual string getExpressionName() => GetType().Name;

        /// <summary>Write this expression to an export: by default an element named after the expression, holding its operands in order.</summary>
        public virtual void export(Saxon.Hej.trace.ExpressionPresenter @out)
        {
            @out.startElement(getExpressionName(), this);
            foreach (Operand o in operands())
            {
                o.getChildExpression().export(@out);
            }
            @out.endElement();
        }

        /// <summary>Export as an element named after the expression, with the given attributes and the operands present, each with its role.</summary>
        protected void exportElement(Saxon.Hej.trace.ExpressionPresenter @out, (string name, string value)[] attributes, params (string role, Expression child)[] children)
        {
            @out.startElement(getExpressionName(), this);
            foreach ((string name, string value) in attributes)
            {
                @out.emitAttribute(name, value);
            }
            foreach ((string role, Expression child) in children)
            {
                if (child != null)
                {
                    @out.setChildRole(role);
                    child.export(@out);
                }
            }
            @out.endElement();
        }

        /// <summary>The direct subexpressions, each with its role. The default is none.</summary>
        public virtual IEnumerable<Operand> operands() => new List<Operand>();

        protected IEnumerable<Operand> operandList(params Operand[] a) => new List<Operand>(a);

        /// <summary>The operands that are present, skipping nulls.</summary>
        protected IEnumerable<Operand> operandSparseList(params Operand[] a)
        {
            List<Operand> list = new List<Operand>();
            foreach (Operand o in a)
            {
                if (o != null)
                {
                    list.Add(o);
                }
            }
            return list;
        }

        public Expression getParentExpression() => parentExpression;

        public void setParentExpression(Expression parent)
        {
            parentExpression = parent;
        }

        /// <summary>Make this the parent of a new child, which takes this location if it has none of its own.</summary>
        public void adoptChildExpression(Expression child)
        {
            if (child == null)
            {
                return;
            }
            child.setParentExpression(this);
            if (Loc.isUnknown(child.getLocation()) && !Loc.isUnknown(location))
            {
                child.setLocation(location);
            }
        }

        /// <summary>Set the parent pointer of every subexpression, throughout the tree.</summary>
        public void restoreParentPointers()
        {
            foreach (Operand o in operands())
            {
                Expression child = o.getChildExpression();
                child.setParentExpression(this);
                child.restoreParentPointers();
            }
        }

        public virtual Location getLocation() => location;

        public virtual void setLocation(Location location)
        {
            this.location = location ?? Loc.NONE;
        }

        public virtual bool isInstruction() => false;

        /// <summary>True if this is an updating expression (XQuery Update); by default, if any operand is.</summary>
        public virtual bool isUpdatingExpression()
        {
            foreach (Operand o in operands())
            {
                if (o.getChildExpression().isUpdatingExpression())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>True if the expression is vacuous: it returns an empty sequence or raises an error.</summary>
        public virtual bool isVacuousExpression() => false;

        /// <summary>True if this is a static call on a built-in function implemented by the given class (or a subclass).</summary>
        public virtual bool isCallOn(global::System.Type function) => false;

        /// <summary>
        /// Report XUST0001 if an operand is an updating expression where none is allowed, or if, among the operands
        /// that may be updating (<see cref="mayBeUpdating"/>), one is updating and another neither updating nor vacuous.
        /// </summary>
        public virtual void checkForUpdatingSubexpressions()
        {
            Expression updating = null, simple = null;
            foreach (Operand o in operands())
            {
                Expression sub = o.getChildExpression();
                sub.checkForUpdatingSubexpressions();
                if (sub.isUpdatingExpression())
                {
                    updating = mayBeUpdating(o) ? sub : throw new XPathException("Updating expression appears in a context where it is not permitted",
                        "XUST0001", sub.getLocation());
                }
                else if (mayBeUpdating(o) && !sub.isVacuousExpression())
                {
                    simple = sub;
                }
            }
            if (updating != null && simple != null)
            {
                throw new XPathException("Updating and non-updating expressions are mixed", "XUST0001", simple.getLocation());
            }
        }

        /// <summary>Whether the operand may be an updating expression: a branch, a return clause, an item of a sequence; by default not.</summary>
        protected virtual bool mayBeUpdating(Operand operand) => false;

        public virtual bool allowExtractingCommonSubexpressions() => true;

        /// <summary>
        /// The expression with the order of its result made irrelevant: returns an equivalent
        /// expression that may deliver the items in any order. The default is unchanged.
        /// </summary>
        public virtual Expression unordered(bool retainAllNodes, bool forStreaming) => this;

        /// <summary>Simplify the expression after parsing; by default, simplify each operand in place and return this.</summary>
        public virtual Expression simplify()
        {
            foreach (Operand o in operands())
            {
                o.setChildExpression(o.getChildExpression().simplify());
            }
            return this;
        }

        /// <summary>Get ready to be evaluated in streaming mode; most expressions need nothing.</summary>
        public virtual void prepareForStreaming()
        {
        }

        /// <summary>
        /// Check, at compile time, that the content this expression constructs is allowed by the
        /// schema type of its parent (the whole content if <paramref name="whole"/>). Only expressions
        /// that construct nodes check anything.
        /// </summary>
        public virtual void checkPermittedContents(SchemaType parentType, bool whole)
        {
        }

        /// <summary>
        /// True if the expression may be evaluated somewhere other than where it appears (lifted out
        /// of a loop, or into a global variable) when its dependencies allow: false if it has side
        /// effects or depends on XSLT context (current(), current-group(), regex groups,
        /// assignable globals), which may differ at the new place.
        /// </summary>
        public virtual bool isLiftable(bool forStreaming)
        {
            return (getSpecialProperties() & StaticProperty.HAS_SIDE_EFFECTS) == 0
                && (getDependencies() & StaticProperty.DEPENDS_ON_XSLT_CONTEXT) == 0;
        }

        /// <summary>An estimate of the work done by this expression alone, not counting its operands.</summary>
        public virtual double getNetCost() => 1;

        /// <summary>An estimate of the work of evaluating the whole subtree: the net cost plus the operands' costs.</summary>
        public double getCost()
        {
            if (cost < 0)
            {
                double total = getNetCost();
                foreach (Operand o in operands())
                {
                    total += o.getChildExpression().getCost();
                }
                cost = total;
            }
            return cost;
        }

        /// <summary>The name of the streaming adjunct class for this expression, or null to use the generic one.</summary>
        public virtual string getStreamerName() => null;

        /// <summary>Which of evaluateItem, iterate and process the expression implements natively.</summary>
        public virtual int getImplementationMethod()
        {
            return (getCardinality() & StaticProperty.ALLOWS_MANY) != 0 ? ITERATE_METHOD : EVALUATE_METHOD;
        }

        public abstract ItemType getItemType();

        /// <summary>The static type of the expression's value: its item type with its cardinality.</summary>
        public SequenceType getStaticType() => SequenceType.makeSequenceType(getItemType(), getCardinality());

        /// <summary>The retained static context of this expression, or failing that, of the nearest ancestor that has one.</summary>
        public RetainedStaticContext getRetainedStaticContext()
        {
            for (Expression e = this; e != null; e = e.parentExpression)
            {
                if (e.retainedStaticContext != null)
                {
                    return e.retainedStaticContext;
                }
            }
            return null;
        }

        /// <summary>The retained static context set on this expression itself, not inherited from an ancestor.</summary>
        public RetainedStaticContext getLocalRetainedStaticContext() => retainedStaticContext;

        public virtual void setRetainedStaticContext(RetainedStaticContext rsc)
        {
            retainedStaticContext = rsc;
        }

        public PackageData getPackageData() => getRetainedStaticContext()?.getPackageData();

        public Configuration getConfiguration() => getRetainedStaticContext()?.getConfiguration();

        /// <summary>
        /// Static type checking: checks the operands, and lets the expression replace itself by one suited to the
        /// types found. By default only the operands are checked.
        /// </summary>
        public virtual Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            typeCheckChildren(visitor, contextInfo);
            return this;
        }

        /// <summary>Optimization after type checking; by default only the operands are optimized.</summary>
        public virtual Expression optimize(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            optimizeChildren(visitor, contextInfo);
            return this;
        }

        protected void typeCheckChildren(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            visitChildren(visitor, contextInfo, (o, c) => o.typeCheck(visitor, c));
        }

        protected void optimizeChildren(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            visitChildren(visitor, contextInfo, (o, c) => o.optimize(visitor, c));
        }

        /// <summary>
        /// Visits the operands: first those controlling a new focus, then the rest. An operand evaluated with a new
        /// focus sees as context item the items of the focus-controlling operand; one with special focus rules is
        /// left to the expression's own typeCheck/optimize.
        /// </summary>
        private void visitChildren(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo, Action<Operand, ContextItemStaticInfo> action)
        {
            ItemType focus = null;
            foreach (Operand o in operands())
            {
                if ((o.getOperandRole().getProperties() & OperandRole.USES_NEW_FOCUS) != 0)
                {
                    action(o, contextInfo);
                    focus = o.getChildExpression().getItemType();
                }
            }
            foreach (Operand o in operands())
            {
                if ((o.getOperandRole().getProperties() & OperandRole.USES_NEW_FOCUS) != 0 || o.hasSpecialFocusRules())
                {
                    continue;
                }
                // under an empty focus (item type none) the operand is never evaluated, so its context item is no static error
                action(o, o.setsNewFocus() && focus != null ? (focus is ErrorType ? visitor.getConfiguration().getDefaultContextItemStaticInfo()
                    : visitor.getConfiguration().makeContextItemStaticInfo(focus)) : contextInfo);
            }
        }

        /// <summary>The static type as a UType, given the UType of the context item.</summary>
        public virtual UType getStaticUType(UType contextItemType) => getItemType().getUType();

        public abstract Expression copy(RebindingMap rebindings);

        protected internal abstract int computeCardinality();

        protected internal virtual int computeSpecialProperties() => 0;

        /// <summary>Dependencies of the expression itself, not counting those of its operands.</summary>
        public virtual int getIntrinsicDependencies() => 0;

        /// <summary>
        /// The intrinsic dependencies combined with those of the operands; an operand evaluated
        /// with a focus of its own passes on none of its focus dependencies.
        /// </summary>
        public virtual int computeDependencies()
        {
            int dependencies = getIntrinsicDependencies();
            foreach (Operand o in operands())
            {
                int d = o.getChildExpression().getDependencies();
                if (!o.hasSameFocus())
                {
                    d &= ~StaticProperty.DEPENDS_ON_FOCUS;
                }
                dependencies |= d;
            }
            return dependencies;
        }

        public void computeStaticProperties()
        {
            staticProperties = computeDependencies() | computeCardinality() | computeSpecialProperties();
        }

        private int getStaticProperties()
        {
            if (staticProperties == -1)
            {
                computeStaticProperties();
            }
            return staticProperties;
        }

        /// <summary>Forget the cached static properties of this expression and of its ancestors.</summary>
        public void resetLocalStaticProperties()
        {
            staticProperties = -1;
            cachedHashCode = -1;
            cost = -1;
            parentExpression?.resetLocalStaticProperties();
        }

        /// <summary>Add a property (for example a special property known from elsewhere) to those computed.</summary>
        public void setStaticProperty(int property)
        {
            staticProperties = getStaticProperties() | property;
        }

        public virtual int getCardinality() => getStaticProperties() & StaticProperty.CARDINALITY_MASK;

        public virtual int getDependencies() => getStaticProperties() & StaticProperty.DEPENDENCY_MASK;

        public virtual int getSpecialProperties() => getStaticProperties() & StaticProperty.SPECIAL_PROPERTY_MASK;

        public bool hasSpecialProperty(int property) => (getSpecialProperties() & property) != 0;

        /// <summary>
        /// The single item result, or null for an empty sequence. The default takes the first item of
        /// iterate(); an expression that can return more than one item must not rely on it.
        /// </summary>
        public virtual Item evaluateItem(XPathContext context) => iterate(context).next();

        /// <summary>
        /// The result as an iterator. The default wraps evaluateItem() or, for an expression that
        /// only implements process(), collects the pushed result first.
        /// </summary>
        public virtual SequenceIterator iterate(XPathContext context)
        {
            if ((getImplementationMethod() & EVALUATE_METHOD) != 0)
            {
                Item item = evaluateItem(context);
                return item == null ? EmptyIterator.INSTANCE : SingletonIterator.makeIterator(item);
            }
            if ((getImplementationMethod() & PROCESS_METHOD) != 0)
            {
                SequenceCollector seq = new SequenceCollector(context.getController().makePipelineConfiguration());
                seq.setTreeModel(context.getController().getModel());
                ComplexContentOutputter output = new ComplexContentOutputter(seq);
                output.open();
                process(output, context);
                output.close();
                return seq.getSequence().iterate();
            }
            throw new InvalidOperationException("iterate() is not implemented for " + GetType().Name);
        }

        /// <summary>The effective boolean value of the result (FORG0006 where it is not defined).</summary>
        public virtual bool effectiveBooleanValue(XPathContext context)
        {
            return ExpressionTool.effectiveBooleanValue(iterate(context));
        }

        /// <summary>The string value of a result of at most one item; the empty string for an empty result.</summary>
        public virtual UnicodeString evaluateAsString(XPathContext context)
        {
            Item item = evaluateItem(context);
            return item == null ? EmptyUnicodeString.getInstance() : item.getUnicodeStringValue();
        }

        /// <summary>Push the result to an outputter; the default appends each item of iterate().</summary>
        public virtual void process(Outputter output, XPathContext context)
        {
            SequenceIterator iter = iterate(context);
            Item item;
            while ((item = iter.next()) != null)
            {
                output.append(item, getLocation(), ReceiverOption.ALL_NAMESPACES);
            }
        }

        /// <summary>Add the changes of this updating expression to the pending update list; one that is not updating is evaluated only for its errors.</summary>
        public virtual void evaluatePendingUpdates(XPathContext context, PendingUpdateList pul)
        {
            SequenceIterator iter = iterate(context);
            while (iter.next() != null) { }
        }

        /// <summary>Add the changes of a subexpression to the pending update list, through its elaborator.</summary>
        protected static void collectUpdates(Expression exp, XPathContext context, PendingUpdateList pul) =>
            exp.makeElaborator().elaborateForUpdate()(context, pul);

        /// <summary>The elaborator for this expression; the default evaluates through iterate, evaluateItem and process.</summary>
        public virtual elab.Elaborator getElaborator() => new elab.FallbackElaborator();

        /// <summary>The pattern matching the nodes this expression selects, where the expression has the form of a pattern ("." being the anchor node).</summary>
        public virtual pattern.Pattern toPattern(Configuration config, bool is30) =>
            throw new XPathException("Cannot convert the expression {" + toShortString() + "} to a pattern", "XTSE0340");

        /// <summary>Record how the expression is to be evaluated, as a code of the evaluator that drives it (e.g. a streaming inversion).</summary>
        public void setEvaluationMethod(int method) { evaluationMethod = method; }

        /// <summary>A new elaborator for this expression, bound to it.</summary>
        public elab.Elaborator makeElaborator() { elab.Elaborator e = getElaborator(); e.setExpression(this); return e; }

        /// <summary>Run a chain of tail calls to completion.</summary>
        public static void dispatchTailCall(TailCall tailCall)
        {
            while (tailCall != null)
            {
                tailCall = tailCall.processLeavingTail();
            }
        }

        public object getExtraProperty(string name)
        {
            return extraProperties != null && extraProperties.TryGetValue(name, out object v) ? v : null;
        }

        /// <summary>Attach an arbitrary named property (used by streaming analysis); null removes it.</summary>
        public void setExtraProperty(string name, object value)
        {
            if (value == null)
            {
                extraProperties?.Remove(name);
                return;
            }
            extraProperties ??= new Dictionary<string, object>();
            extraProperties[name] = value;
        }

        internal void clearExtraProperties()
        {
            extraProperties = null;
        }

        /// <summary>True if the two expressions compute the same thing (the same object, or Equals).</summary>
        public bool isEqual(Expression other) => ReferenceEquals(this, other) || Equals(other);

        /// <summary>A hash code consistent with a subclass's structural Equals; the default is identity.</summary>
        protected internal virtual int computeHashCode() => base.GetHashCode();

        public override int GetHashCode()
        {
            if (cachedHashCode == -1)
            {
                cachedHashCode = computeHashCode();
            }
            return cachedHashCode;
        }

        /// <summary>A short description of the expression, for diagnostics.</summary>
        public virtual string toShortString() => getExpressionName();
    }
}
