namespace Saxon.Hej.type
{
    using System.Collections.Generic;
    using System.Linq;
    using Saxon.Hej.om;

    /// <summary>An anonymous union of plain types, union(T1, T2, ...): an atomic value matches if it matches any member.</summary>
    public class LocalUnionType : PlainType, ChoiceType
    {
        private readonly PlainType[] members;

        protected LocalUnionType(PlainType[] members)
        {
            // The array is stored as given and returned by getPlainMemberTypes as an IList, so
            // changes to it change this union.
            this.members = members;
        }

        public static LocalUnionType of(params PlainType[] members) => new LocalUnionType(members);

        public IList<PlainType> getPlainMemberTypes() => members;

        public IEnumerable<ItemType> getAlternatives() => members;

        public Genre getGenre() => Genre.ATOMIC;

        /// <summary>
        /// Starts from VOID, so a union with no members has the VOID UType.
        /// </summary>
        public UType getUType() => members.Aggregate(UType.VOID, (u, t) => u.union(t.getUType()));

        public bool isAtomicType() => false;

        public bool isPlainType() => true;

        /// <summary>
        /// With no members, nothing matches.
        /// </summary>
        public bool matches(Item item) => members.Any(t => t.matches(item));

        /// <summary>
        /// Derived from the combined UType, not from the members' own primitive types.
        /// </summary>
        public ItemType getPrimitiveItemType() => getUType().toItemType();

        public int getPrimitiveType() => StandardNames.XS_ANY_ATOMIC_TYPE;

        public PlainType getAtomizedItemType() => this;

        public double getDefaultPriority() => 0;

        public string getBasicAlphaCode() => "A";

        public virtual string toExportString() => "union(" + string.Join(", ", members.Select(t => t.toExportString())) + ")";

        public override string ToString() => toExportString();
    }
}
