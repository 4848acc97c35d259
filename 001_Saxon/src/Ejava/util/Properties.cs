using System.Collections.Generic;

namespace Saxon.Ejava.util
{
    /// <summary>
    /// A table of string properties (names to values), such as serialization parameters or
    /// licence features.
    /// </summary>
    public class Properties
    {
        private readonly Dictionary<string, string> table = new Dictionary<string, string>();

        /// <summary>
        /// The value of the named property, or null if it is not set.
        /// </summary>
        public string getProperty(string key)
        {
            return table.TryGetValue(key, out string value) ? value : null;
        }

        /// <summary>
        /// Sets the property, replacing any earlier value.
        /// </summary>
        public void setProperty(string key, string value)
        {
            table[key] = value;
        }

        /// <summary>
        /// Copies every property of other into this table, replacing values of the same name.
        /// </summary>
        public void putAll(Properties other)
        {
            foreach (KeyValuePair<string, string> entry in other.table)
            {
                table[entry.Key] = entry.Value;
            }
        }

        public void clear()
        {
            table.Clear();
        }

        /// <summary>
        /// A snapshot of the property names, unaffected by later changes to the table.
        /// </summary>
        public ISet<string> stringPropertyNames()
        {
            return new global::System.Collections.Generic.HashSet<string>(table.Keys);
        }
    }
}
