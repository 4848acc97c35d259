namespace Saxon.Hej.trans
{
    using System.Collections.Generic;
    using Saxon.Hej.om;

    /// <summary>The decimal formats of a package (xsl:decimal-format): the default one and those with names.</summary>
    public class DecimalFormatManager
    {
        private readonly DecimalSymbols defaultDecimalFormat = new DecimalSymbols();
        private readonly Dictionary<StructuredQName, DecimalSymbols> formatTable = new Dictionary<StructuredQName, DecimalSymbols>();

        public DecimalSymbols getDefaultDecimalFormat() => defaultDecimalFormat;

        /// <summary>The named decimal format, or null if there is none of that name.</summary>
        public DecimalSymbols getNamedDecimalFormat(StructuredQName name) => formatTable.TryGetValue(name, out DecimalSymbols d) ? d : null;

        /// <summary>The named decimal format, made (with the default symbols) if there is none yet.</summary>
        public DecimalSymbols obtainNamedDecimalFormat(StructuredQName name)
        {
            if (!formatTable.TryGetValue(name, out DecimalSymbols d))
            {
                formatTable[name] = d = new DecimalSymbols();
            }
            return d;
        }

        public IEnumerable<StructuredQName> getDecimalFormatNames() => formatTable.Keys;

        /// <summary>Check that each format's symbols are distinct (XTSE1300).</summary>
        public void checkConsistency()
        {
            defaultDecimalFormat.checkConsistency("#default");
            foreach (KeyValuePair<StructuredQName, DecimalSymbols> e in formatTable)
            {
                e.Value.checkConsistency(e.Key.getDisplayName());
            }
        }
    }
}
