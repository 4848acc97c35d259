namespace Saxon.Hej.ma.map
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// map { K1 : V1, ... }: each key must atomize to a single atomic value (XPTY0004) and no two keys may
    /// be the same key (XQDY0137).
    /// </summary>
    public class MapConstructor : Expression
    {
        private readonly Operand[] keyOps;
        private readonly Operand[] valueOps;

        public MapConstructor(Expression[] keys, Expression[] values)
        {
            keyOps = new Operand[keys.Length];
            valueOps = new Operand[values.Length];
            for (int i = 0; i < keys.Length; i++)
            {
                // Each key is atomized, so a node key becomes its typed value. values must be as
                // long as keys, because both are indexed by i.
                keyOps[i] = new Operand(this, Atomizer.makeAtomizer(keys[i], null), OperandRole.SINGLE_ATOMIC);
                valueOps[i] = new Operand(this, values[i], OperandRole.NAVIGATE);
            }
        }

        public override string getExpressionName() => "map";

        public override IEnumerable<Operand> operands()
        {
            List<Operand> list = new List<Operand>();
            // Operands are listed interleaved as key, value, key, value.
            for (int i = 0; i < keyOps.Length; i++)
            {
                list.Add(keyOps[i]);
                list.Add(valueOps[i]);
            }
            return list;
        }

        public override ItemType getItemType() => MapType.ANY_MAP_TYPE;

        protected internal override int computeCardinality() => StaticProperty.EXACTLY_ONE;

        public override Item evaluateItem(XPathContext context)
        {
            // Without package data the 3.1 comparison rules are used.
            int version = getPackageData()?.getHostLanguageVersion() ?? 31;
            GeneralMapBuilder builder = new GeneralMapBuilder(version);
            for (int i = 0; i < keyOps.Length; i++)
            {
                SequenceIterator keys = keyOps[i].getChildExpression().iterate(context);
                Item key = keys.next();
                // An empty key, or one that atomizes to more than one value, is a type error
                // XPTY0004.
                if (key == null || keys.next() != null)
                {
                    throw new XPathException("A key in a map constructor must be a single atomic value", "XPTY0004", getLocation()).asTypeError();
                }
                AtomicValue k = (AtomicValue)key;
                // Duplicates are detected by the built map's own key comparison for this version.
                // The check comes before the value is evaluated, so a duplicate entry's value is
                // never computed.
                if (builder.getCompletedMap().get(k) != null)
                {
                    throw new XPathException("Duplicate key in map constructor: " + k.getStringValue(), "XQDY0137", getLocation());
                }
                // Values are evaluated eagerly, in source order.
                builder.put(k, ExpressionTool.eagerEvaluate(valueOps[i].getChildExpression(), context));
            }
            return builder.getCompletedMap();
        }

        public override Expression copy(RebindingMap rebindings)
        {
            Expression[] keys = new Expression[keyOps.Length], values = new Expression[valueOps.Length];
            for (int i = 0; i < keys.Length; i++)
            {
                keys[i] = keyOps[i].getChildExpression().copy(rebindings);
                values[i] = valueOps[i].getChildExpression().copy(rebindings);
            }
            MapConstructor c = new MapConstructor(keys, values);
            ExpressionTool.copyLocationInfo(this, c);
            return c;
        }
    }
}
