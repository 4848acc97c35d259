namespace Saxon.Hej.expr.instruct
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Saxon.Hej.om;
    using Saxon.Hej.pattern;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// The numbering part of xsl:number: the place numbers of a node (level single, multiple or
    /// any, with count and from patterns), as a sequence of integers for NumberSequenceFormatter.
    /// </summary>
    public class NumberInstruction : Expression
    {
        public const int SINGLE = 0;
        public const int MULTI = 1;
        public const int ANY = 2;
        public const int SIMPLE = 3;

        private readonly Operand selectOp;
        private readonly Operand startAtOp;
        private readonly int level;
        private readonly Pattern count;
        private readonly Pattern from;

        /// <summary>Numbering of the node selected (the context item if select is null); count null means nodes of the same kind and name.</summary>
        public NumberInstruction(Expression select, int level, Pattern count, Pattern from, Expression startAt)
        {
            selectOp = select == null ? null : new Operand(this, select, OperandRole.NAVIGATE);
            startAtOp = startAt == null ? null : new Operand(this, startAt, OperandRole.SINGLE_ATOMIC);
            this.level = level;
            this.count = count;
            this.from = from;
        }

        public override string getExpressionName() => "nodeNum";

        public override void export(Saxon.Hej.trace.ExpressionPresenter @out) =>
            exportElement(@out, new (string, string)[] { ("level", level.ToString()) }, ("select", selectOp?.getChildExpression()),
                ("startAt", startAtOp?.getChildExpression()), ("count", count), ("from", from));

        public Expression getSelect() => selectOp?.getChildExpression();

        public int getLevel() => level;

        public Pattern getCount() => count;

        public Pattern getFrom() => from;

        public Expression getStartAt() => startAtOp?.getChildExpression();

        public override IEnumerable<Operand> operands()
        {
            List<Operand> list = new List<Operand>();
            if (selectOp != null) list.Add(selectOp);
            if (startAtOp != null) list.Add(startAtOp);
            return list;
        }

        public override ItemType getItemType() => BuiltInAtomicType.INTEGER;

        /// <summary>
        /// Only MULTI can give more than one number; every other level gives zero or one.
        /// </summary>
        protected internal override int computeCardinality() => level == MULTI ? StaticProperty.ALLOWS_ZERO_OR_MORE : StaticProperty.ALLOWS_ZERO_OR_ONE;

        public override int getIntrinsicDependencies() => selectOp == null ? StaticProperty.DEPENDS_ON_CONTEXT_ITEM : 0;

        /// <summary>After optimizing the operands, the optimizer may replace the numbering by a faster equivalent.</summary>
        public override Expression optimize(parser.ExpressionVisitor visitor, parser.ContextItemStaticInfo contextInfo)
        {
            optimizeChildren(visitor, contextInfo);
            return visitor.obtainOptimizer().optimizeNumberInstruction(this, contextInfo) ?? this;
        }

        public override SequenceIterator iterate(XPathContext context)
        {
            Item item = selectOp == null ? context.getContextItem() : getSelect().evaluateItem(context);
            if (!(item is NodeInfo node))
            {
                // XTTE0990 is used when there is no select and no context item. XTTE1000 is used
                // when the item is absent or is not a node.
                throw new XPathException("The node to be numbered must be a node", item == null && selectOp == null ? "XTTE0990" : "XTTE1000", getLocation());
            }
            // start-at is a whitespace-separated list, and the default is a single "1".
            string[] startAt = startAtOp == null ? new[] { "1" } : startAtOp.getChildExpression().evaluateAsString(context).ToString().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            XPathContextMajor c = context.newContext();
            // Without a count pattern, a node is counted when it has the same kind and expanded
            // name as the numbered node.
            Func<NodeInfo, bool> counted = count == null
                ? (n => n.getNodeKind() == node.getNodeKind() && n.getLocalPart() == node.getLocalPart() && n.getNamespaceUri().Equals(node.getNamespaceUri()))
                : (n => count.matches(n, c));
            // Without a from pattern, the walks go all the way to the root.
            Func<NodeInfo, bool> isFrom = n => from != null && from.matches(n, c);
            List<long> numbers = new List<long>();
            if (level == ANY)
            {
                // The numbered node and every matching preceding or ancestor node are counted.
                // Counting stops after the first node that matches from, and that node is still
                // counted if it matches. Zero matches give an empty sequence.
                long n = 0;
                SequenceIterator iter = tree.util.Navigator.iteratePrecedingOrAncestorAxis(node, null);
                for (NodeInfo p = node; p != null; p = (NodeInfo)iter.next())
                {
                    if (counted(p))
                    {
                        n++;
                    }
                    if (isFrom(p))
                    {
                        break;
                    }
                }
                if (n > 0)
                {
                    numbers.Add(n);
                }
            }
            else
            {
                // Every level except ANY, including SIMPLE, walks the ancestor-or-self nodes. Each
                // counted node gets one plus the number of counted preceding siblings. Levels
                // other than MULTI stop at the first counted node.
                for (NodeInfo a = node; a != null; a = (NodeInfo)a.getParent())
                {
                    if (counted(a))
                    {
                        long n = 1;
                        SequenceIterator siblings = a.iteratePrecedingSiblingAxis(null);
                        for (NodeInfo s; (s = (NodeInfo)siblings.next()) != null;)
                        {
                            if (counted(s))
                            {
                                n++;
                            }
                        }
                        // The number is inserted at the front so the outermost level comes first.
                        // For example, the third item in the second section gives [2, 3].
                        numbers.Insert(0, n);
                        if (level != MULTI)
                        {
                            break;
                        }
                    }
                    // from is checked after counting, so a from-matching ancestor that is also
                    // counted still contributes its number.
                    if (isFrom(a))
                    {
                        break;
                    }
                }
            }
            List<Int64Value> result = new List<Int64Value>();
            for (int i = 0; i < numbers.Count; i++)
            {
                // The i-th number uses the i-th start-at value, and the last value is reused after
                // that. With start-at "0 1", numbers [2, 3, 4] become [1, 3, 4]. An empty or
                // all-whitespace start-at gives index -1 here, which fails with XTDE0030 as soon
                // as there is a number.
                if (!long.TryParse(startAt.ElementAtOrDefault(Math.Min(i, startAt.Length - 1)), out long start))
                {
                    throw new XPathException("The start-at of xsl:number must be a list of integers", "XTDE0030", getLocation());
                }
                result.Add(new Int64Value(numbers[i] + start - 1));
            }
            return new ListIterator.Of<Int64Value>(result);
        }

        public override Expression copy(RebindingMap rebindings)
        {
            NumberInstruction n = new NumberInstruction(getSelect()?.copy(rebindings), level, count, from, startAtOp?.getChildExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, n);
            return n;
        }
    }
}
