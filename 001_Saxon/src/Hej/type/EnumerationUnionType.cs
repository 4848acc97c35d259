namespace Saxon.Hej.type
{
    using System.Linq;
    using Saxon.Hej.str;

    /// <summary>The enumeration type enum("a", "b", ...): the union of one singleton enumeration type per value.</summary>
    public class EnumerationUnionType : LocalUnionType
    {
        private readonly string[] values;

        private EnumerationUnionType(string[] values)
            : base(values.Select(v => (PlainType)new SingletonEnumType(StringView.tidy(v))).ToArray())
        {
            this.values = values;
        }

        public static EnumerationUnionType of(params string[] values) => new EnumerationUnionType(values);

        public override string toExportString() => "enum(" + string.Join(", ", values.Select(SingletonEnumType.quote)) + ")";
    }
}
