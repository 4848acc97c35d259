namespace Saxon.Hej.serialize
{
    using System.Collections;
    using System.Collections.Generic;
    using Saxon.Hej.om;

    /// <summary>The character maps of a stylesheet, indexed by name.</summary>
    public class CharacterMapIndex : IEnumerable<CharacterMap>
    {
        private readonly Dictionary<StructuredQName, CharacterMap> index = new Dictionary<StructuredQName, CharacterMap>();

        public CharacterMap getCharacterMap(StructuredQName name)
        {
            // An unknown name gives null rather than an exception.
            return index.TryGetValue(name, out CharacterMap map) ? map : null;
        }

        public void putCharacterMap(StructuredQName name, CharacterMap charMap)
        {
            // A second map with the same name replaces the first.
            index[name] = charMap;
        }

        /// <summary>
        /// Dictionary order is not guaranteed, so callers must not rely on the order of
        /// declaration.
        /// </summary>
        public IEnumerator<CharacterMap> GetEnumerator() => index.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
