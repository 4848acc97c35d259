namespace Saxon.Hej.ma.map
{
    using System.Collections.Generic;
    using System.Text;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// The item type record(...): maps with the named string-keyed fields, each value matching its
    /// field's type; an optional field may be absent; an extensible record allows other keys too.
    /// </summary>
    public class RecordType : FunctionItemType
    {
        /// <summary>One field of a record type.</summary>
        public class Field
        {
            public readonly string name;
            public readonly SequenceType type;
            public readonly bool optional;

            public Field(string name, SequenceType type, bool optional)
            {
                this.name = name;
                this.type = type;
                this.optional = optional;
            }
        }

        /// <summary>
        /// The schema-type-record of XPath 4.0, describing a schema type: its name, whether it is simple, and
        /// functions giving its base type and, where they apply, its primitive type, simple content type, an
        /// instance test and a constructor.
        /// </summary>
        public static readonly RecordType SCHEMA_TYPE_RECORD = new RecordType(
            new[] { "name", "is-simple", "base-type", "primitive-type", "variety", "members", "simple-content-type", "matches", "constructor" },
            new[] {
                SequenceType.optional(BuiltInAtomicType.QNAME), SequenceType.SINGLE_BOOLEAN, typeSupplier(StaticProperty.ALLOWS_ZERO_OR_ONE),
                typeSupplier(StaticProperty.EXACTLY_ONE), SequenceType.SINGLE_STRING, typeSupplier(StaticProperty.ALLOWS_ZERO_OR_MORE),
                typeSupplier(StaticProperty.EXACTLY_ONE),
                SequenceType.one(new SpecificFunctionType(new[] { SequenceType.SINGLE_ATOMIC }, SequenceType.SINGLE_BOOLEAN)),
                SequenceType.one(new SpecificFunctionType(new[] { SequenceType.SINGLE_ATOMIC }, SequenceType.ATOMIC_SEQUENCE)) },
            new[] { "primitive-type", "variety", "members", "simple-content-type", "matches", "constructor" },
            true);

        private static SequenceType typeSupplier(int cardinality) =>
            SequenceType.one(new SpecificFunctionType(new SequenceType[0], SequenceType.makeSequenceType(MapType.ANY_MAP_TYPE, cardinality)));

        private readonly List<Field> fields = new List<Field>();
        private readonly bool extensible;

        /// <summary>Fields named by names with the types at the same positions; those in optionalNames may be absent.</summary>
        public RecordType(IList<string> names, IList<SequenceType> types, IList<string> optionalNames, bool extensible)
        {
            for (int i = 0; i < names.Count; i++)
            {
                fields.Add(new Field(names[i], types[i], optionalNames.Contains(names[i])));
            }
            this.extensible = extensible;
        }

        private RecordType(Field[] fields, bool extensible)
        {
            this.fields.AddRange(fields);
            this.extensible = extensible;
        }

        public static RecordType nonExtensible(params Field[] fields) => new RecordType(fields, false);

        public Genre getGenre() => Genre.MAP;

        public UType getUType() => UType.MAP;

        public bool isAtomicType() => false;

        public bool isPlainType() => false;

        public bool matches(Item item)
        {
            if (!(item is MapItem map))
            {
                return false;
            }
            int present = 0;
            foreach (Field field in fields)
            {
                GroundedValue value = map.get(new StringValue(field.name));
                if (value == null ? !field.optional : !field.type.matches(value, null))
                {
                    return false;
                }
                present += value == null ? 0 : 1;
            }
            return extensible || map.size() == present;
        }

        public ItemType getPrimitiveItemType() => MapType.ANY_MAP_TYPE;

        public int getPrimitiveType() => -1;

        /// <summary>Null: maps cannot be atomized.</summary>
        public PlainType getAtomizedItemType() => null;

        public double getDefaultPriority() => 0.5;

        public string getBasicAlphaCode() => "FM";

        public string toExportString() => ToString();

        /// <summary>Used as a function, a record takes one key.</summary>
        public SequenceType[] getArgumentTypes() => new SequenceType[] { SequenceType.SINGLE_ATOMIC };

        public SequenceType getResultType() => SequenceType.ANY_SEQUENCE;

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("record(");
            for (int i = 0; i < fields.Count; i++)
            {
                sb.Append(i == 0 ? "" : ", ").Append(fields[i].name).Append(fields[i].optional ? "?" : "").Append(" as ").Append(fields[i].type);
            }
            return sb.Append(extensible ? (fields.Count == 0 ? "*" : ", *") : "").Append(')').ToString();
        }
    }
}
