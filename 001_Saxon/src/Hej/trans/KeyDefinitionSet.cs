namespace Saxon.Hej.trans
{
    using System.Collections.Generic;
    using Saxon.Hej.om;

    /// <summary>The xsl:key declarations that share one name, which together define one key.</summary>
    public class KeyDefinitionSet
    {
        private readonly StructuredQName keyName;
        private readonly int keySetNumber;
        private readonly List<KeyDefinition> keyDefinitions = new List<KeyDefinition>();
        private string collationName;
        private bool reusable = true;

        public KeyDefinitionSet(StructuredQName keyName, int keySetNumber)
        {
            this.keyName = keyName;
            this.keySetNumber = keySetNumber;
        }

        /// <summary>Add a declaration; all the declarations of a key must use the same collation (XTSE1220).</summary>
        public void addKeyDefinition(KeyDefinition keyDef)
        {
            if (keyDefinitions.Count == 0)
            {
                collationName = keyDef.getCollationName();
            }
            else if (!Equals(collationName, keyDef.getCollationName()) || keyDefinitions[0].isComposite() != keyDef.isComposite())
            {
                throw new XPathException("All the declarations of key " + keyName.getDisplayName()
                    + " must have the same collation and the same value of composite", "XTSE1220", keyDef);
            }
            keyDefinitions.Add(keyDef);
        }

        public StructuredQName getKeyName() => keyName;

        public List<KeyDefinition> getKeyDefinitions() => keyDefinitions;

        public string getCollationName() => collationName;

        public bool isComposite() => keyDefinitions.Count != 0 && keyDefinitions[0].isComposite();

        public bool isRangeKey() => keyDefinitions.Count != 0 && keyDefinitions[0].isRangeKey();

        /// <summary>True if the key may be shared by equivalent lookups that the optimizer makes.</summary>
        public bool isReusable() => reusable;

        public void setReusable(bool reusable)
        {
            this.reusable = reusable;
        }
    }
}
