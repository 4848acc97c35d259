namespace Saxon.Hej.om
{
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>The items of a grounded value as an enumerable, read by position.</summary>
    public class GroundedValueAsIterable : IEnumerable<Item>
    {
        private readonly GroundedValue value;

        public GroundedValueAsIterable(GroundedValue value)
        {
            this.value = value;
        }

        public IEnumerator<Item> GetEnumerator()
        {
            // The length is read once when enumeration starts. Each item is then fetched through
            // itemAt, so every step costs what the value's itemAt costs.
            int n = value.getLength();
            for (int i = 0; i < n; i++)
            {
                yield return value.itemAt(i);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
