namespace Saxon.Hej.type
{
    using System.Collections.Generic;
    using System.Linq;
    using Saxon.Hej.om;

    /// <summary>The choice item type (T1 | T2 | ...) of XPath 4.0: an item matches if it matches any of the alternatives.</summary>
    public class ChoiceItemType : ItemType, ChoiceType
    {
        private readonly ItemType[] types;

        protected ChoiceItemType(ItemType[] types)
        {
            this.types = types;
        }

        public static ChoiceItemType of(params ItemType[] types) => new ChoiceItemType(types);

        /// <summary>The alternatives, in the order written.</summary>
        public IEnumerable<ItemType> getAlternatives() => types;

        public Genre getGenre() => types.All(t => t.getGenre() == types[0].getGenre()) ? types[0].getGenre() : Genre.ANY;

        public UType getUType() => types.Aggregate(UType.VOID, (u, t) => u.union(t.getUType()));

        public bool isAtomicType() => false;

        public bool isPlainType() => types.All(t => t.isPlainType());

        public bool matches(Item item) => types.Any(t => t.matches(item));

        public ItemType getPrimitiveItemType() => getUType().toItemType();

        public int getPrimitiveType() => -1;

        /// <summary>The alternatives' common atomized type if they all have the same one, else xs:anyAtomicType, or null if none can be atomized.</summary>
        public PlainType getAtomizedItemType()
        {
            PlainType first = types[0].getAtomizedItemType();
            return types.All(t => Equals(t.getAtomizedItemType(), first)) ? first
                : types.Any(t => t.getAtomizedItemType() != null) ? BuiltInAtomicType.ANY_ATOMIC : null;
        }

        public double getDefaultPriority() => types.Max(t => t.getDefaultPriority());

        public string getBasicAlphaCode() => "";

        public string toExportString() => "(" + string.Join(" | ", types.Select(t => t.toExportString())) + ")";

        public override string ToString() => toExportString();
    }
}
