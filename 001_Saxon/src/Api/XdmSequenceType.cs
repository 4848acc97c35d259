namespace Saxon.Api
{
    using System;

    /// <summary>A sequence type: an item type with an occurrence indicator.</summary>
    public class XdmSequenceType
    {
        /// <param name="itemType">the type of each item</param>
        /// <param name="occurrenceIndicator">'?' (zero or one), '*' (zero or more), '+' (one or more),
        /// or ' ' (exactly one)</param>
        /// <exception cref="ArgumentException">for any other occurrence indicator</exception>
        public XdmSequenceType(XdmItemType itemType, char occurrenceIndicator)
        {
            if ("?*+ ".IndexOf(occurrenceIndicator) < 0)
            {
                throw new ArgumentException("Invalid occurrence indicator '" + occurrenceIndicator + "'");
            }
            ItemType = itemType;
            OccurrenceIndicator = occurrenceIndicator;
        }

        public XdmItemType ItemType { get; }

        public char OccurrenceIndicator { get; }
    }
}
