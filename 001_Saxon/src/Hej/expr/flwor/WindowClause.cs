namespace Saxon.Hej.expr.flwor
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// for tumbling|sliding window $w in SEQ start ... when C1 (only? end ... when C2)?: for each input tuple,
    /// one tuple per window of SEQ. A window starts at each item where C1 is true (for tumbling windows only
    /// items after the previous window are tried) and ends at the first item from there where C2 is true;
    /// with no such item it ends at the last item, or is dropped if "only end" was written. A tumbling window
    /// without end condition ends before the next item where C1 is true.
    /// </summary>
    public class WindowClause : Clause
    {
        /// <summary>The variables of a start or end condition: current item, position, previous and next item, each optional.</summary>
        public sealed class Condition
        {
            internal readonly LocalVariableBinding[] vars;

            public Condition(LocalVariableBinding current, LocalVariableBinding position, LocalVariableBinding previous, LocalVariableBinding next)
            {
                vars = new[] { current, position, previous, next };
            }

            /// <summary>Bind the variables for the item at position p (from 1) of the items.</summary>
            internal void bind(XPathContext context, List<Item> items, int p)
            {
                Sequence[] values = { items[p - 1], new Int64Value(p), p > 1 ? items[p - 2] : EmptySequence.INSTANCE, p < items.Count ? items[p] : EmptySequence.INSTANCE };
                for (int i = 0; i < 4; i++)
                {
                    if (vars[i] != null)
                    {
                        context.setLocalVariable(vars[i].getLocalSlotNumber(), values[i]);
                    }
                }
            }

            internal Condition copy(RebindingMap rebindings) =>
                new Condition(copyBinding(vars[0], rebindings), copyBinding(vars[1], rebindings), copyBinding(vars[2], rebindings), copyBinding(vars[3], rebindings));
        }

        private readonly bool sliding;
        private readonly LocalVariableBinding windowVariable;
        private Condition start = new Condition(null, null, null, null);
        private Condition end;
        private bool endOnly;

        /// <param name="windowVariable">the variable bound to each window; its required type is the declared type (ANY_SEQUENCE if none)</param>
        public WindowClause(bool sliding, LocalVariableBinding windowVariable, Expression sequence)
        {
            this.sliding = sliding;
            this.windowVariable = windowVariable;
            addChild(sequence, OperandRole.NAVIGATE);
            addChild(null, OperandRole.INSPECT);
            addChild(null, OperandRole.INSPECT);
        }

        public void setStartCondition(Condition vars, Expression when)
        {
            start = vars;
            setChild(1, when);
        }

        public void setEndCondition(Condition vars, Expression when, bool only)
        {
            end = vars;
            endOnly = only;
            setChild(2, when);
        }

        public override LocalVariableBinding[] getRangeVariables()
        {
            List<LocalVariableBinding> all = new List<LocalVariableBinding> { windowVariable };
            all.AddRange(start.vars);
            all.AddRange(end?.vars ?? new LocalVariableBinding[0]);
            return present(all.ToArray());
        }

        public override string getClauseName() => sliding ? "for sliding window" : "for tumbling window";

        public override int getTupleCardinality(int input) => Cardinality.multiply(input, StaticProperty.ALLOWS_ZERO_OR_MORE);

        public override TuplePull getPullStream(TuplePull source, XPathContext context) => new Pull(this, source);

        public override Clause copy(RebindingMap rebindings)
        {
            WindowClause copy = new WindowClause(sliding, copyBinding(windowVariable, rebindings), getChild(0).copy(rebindings));
            Condition s = start.copy(rebindings);
            copy.setStartCondition(s, getChild(1)?.copy(rebindings));
            if (end != null)
            {
                Condition e = end.copy(rebindings);
                copy.setEndCondition(e, getChild(2).copy(rebindings), endOnly);
            }
            return copy;
        }

        /// <summary>The windows of the items, as (first, last) positions from 1.</summary>
        private List<(int, int)> findWindows(List<Item> items, XPathContext context)
        {
            List<(int, int)> windows = new List<(int, int)>();
            int n = items.Count;
            bool startsAt(int p)
            {
                start.bind(context, items, p);
                return getChild(1).effectiveBooleanValue(context);
            }
            for (int s = 1; s <= n; s++)
            {
                if (!startsAt(s))
                {
                    continue;
                }
                int e = s;
                if (end == null)
                {
                    while (e < n && !startsAt(e + 1))
                    {
                        e++;
                    }
                }
                else
                {
                    while (e <= n && !endsAt(e))
                    {
                        e++;
                    }
                    if (e > n)
                    {
                        if (endOnly && sliding)
                        {
                            continue;
                        }
                        if (endOnly)
                        {
                            break;
                        }
                        e = n;
                    }
                }
                windows.Add((s, e));
                if (!sliding)
                {
                    s = e;
                }
            }
            return windows;

            bool endsAt(int p)
            {
                end.bind(context, items, p);
                return getChild(2).effectiveBooleanValue(context);
            }
        }

        private sealed class Pull : TuplePull
        {
            private readonly WindowClause clause;
            private readonly TuplePull source;
            private List<Item> items;
            private List<(int, int)> windows;
            private int next;

            internal Pull(WindowClause clause, TuplePull source)
            {
                this.clause = clause;
                this.source = source;
            }

            public override bool nextTuple(XPathContext context)
            {
                while (windows == null || next == windows.Count)
                {
                    if (!source.nextTuple(context))
                    {
                        return false;
                    }
                    items = new List<Item>();
                    SequenceIterator iter = clause.getChild(0).iterate(context);
                    for (Item item; (item = iter.next()) != null;)
                    {
                        items.Add(item);
                    }
                    windows = clause.findWindows(items, context);
                    next = 0;
                }
                (int s, int e) = windows[next++];
                GroundedValue window = SequenceExtent.makeSequenceExtent(items.GetRange(s - 1, e - s + 1));
                if (!clause.windowVariable.getRequiredType().matches(window, context.getConfiguration().getTypeHierarchy()))
                {
                    throw new XPathException("A window does not match the declared type of $" + clause.windowVariable.getVariableQName().getDisplayName(),
                        "XPTY0004").asTypeError();
                }
                context.setLocalVariable(clause.windowVariable.getLocalSlotNumber(), window);
                clause.start.bind(context, items, s);
                clause.end?.bind(context, items, e);
                return true;
            }
        }
    }
}
