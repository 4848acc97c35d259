namespace Saxon.Hej.ma.map
{
    using Saxon.Hej.om;

    /// <summary>A ShapedMap in which a null value means the key is absent from the map.</summary>
    public class SparseShapedMap : ShapedMap
    {
        public SparseShapedMap(Shape shape, GroundedValue[] values) : base(shape, values)
        {
        }

        protected override bool isPresent(int slot) => values[slot] != null;

        protected override ShapedMap withValues(GroundedValue[] newValues) => new SparseShapedMap(shape, newValues);
    }
}
