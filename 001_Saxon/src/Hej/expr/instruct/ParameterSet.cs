namespace Saxon.Hej.expr.instruct
{
    using Saxon.Hej.om;

    /// <summary>
    /// The parameters passed to a template, or the tunnel parameters in force: names, values, and
    /// whether each value has been checked against the type the receiving parameter requires.
    /// </summary>
    public class ParameterSet
    {
        public const int NOT_SUPPLIED = 0;
        public const int SUPPLIED = 1;
        public const int SUPPLIED_AND_CHECKED = 2;

        public static readonly ParameterSet EMPTY_PARAMETER_SET = new ParameterSet(0);

        private StructuredQName[] keys;
        private Sequence[] values;
        private bool[] typeChecked;
        private int used;

        public ParameterSet() : this(10)
        {
        }

        public ParameterSet(int capacity)
        {
            keys = new StructuredQName[capacity];
            values = new Sequence[capacity];
            typeChecked = new bool[capacity];
        }

        /// <summary>A copy of an existing set, with room for some extra entries.</summary>
        public ParameterSet(ParameterSet existing, int extra) : this(existing.used + extra)
        {
            for (int i = 0; i < existing.used; i++)
            {
                put(existing.keys[i], existing.values[i], existing.typeChecked[i]);
            }
        }

        public int size() => used;

        /// <summary>Add a parameter, replacing any of the same name.</summary>
        public void put(StructuredQName id, Sequence value, bool isChecked)
        {
            int i = getIndex(id);
            if (i < 0)
            {
                if (used == keys.Length)
                {
                    int n = used * 2 + 5;
                    System.Array.Resize(ref keys, n);
                    System.Array.Resize(ref values, n);
                    System.Array.Resize(ref typeChecked, n);
                }
                i = used++;
                keys[i] = id;
            }
            values[i] = value;
            typeChecked[i] = isChecked;
        }

        /// <summary>The names of the parameters; only the first size() entries are in use.</summary>
        public StructuredQName[] getParameterNames() => keys;

        /// <summary>The index of the named parameter, or -1.</summary>
        public int getIndex(StructuredQName id)
        {
            for (int i = 0; i < used; i++)
            {
                if (keys[i].Equals(id))
                {
                    return i;
                }
            }
            return -1;
        }

        public Sequence getValue(int index) => values[index];

        public bool isTypeChecked(int index) => typeChecked[index];

        /// <summary>Replace each value by a grounded copy, so that it no longer depends on a context.</summary>
        public void materializeValues()
        {
            for (int i = 0; i < used; i++)
            {
                values[i] = values[i].materialize();
            }
        }
    }
}
