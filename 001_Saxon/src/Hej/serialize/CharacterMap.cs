namespace Saxon.Hej.serialize
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.z;

    /// <summary>A character map (xsl:character-map): characters and the strings that replace them on output.</summary>
    public class CharacterMap
    {
        private readonly StructuredQName name;
        private readonly IntHashMap<string> charMap;
        private int min = int.MaxValue;
        private int max;

        public CharacterMap(StructuredQName name, IntHashMap<string> map)
        {
            this.name = name;
            charMap = map;
            IntIterator keys = map.keyIterator();
            while (keys.hasNext())
            {
                int c = keys.next();
                min = global::System.Math.Min(min, c);
                max = global::System.Math.Max(max, c);
            }
        }

        /// <summary>A character map combining the maps given; later maps win where two map the same character.</summary>
        public CharacterMap(IEnumerable<CharacterMap> list) : this(null, merge(list))
        {
        }

        /// <summary>A named character map combining the maps given.</summary>
        public CharacterMap(StructuredQName name, IEnumerable<CharacterMap> list) : this(name, merge(list))
        {
        }

        private static IntHashMap<string> merge(IEnumerable<CharacterMap> list)
        {
            IntHashMap<string> merged = new IntHashMap<string>();
            foreach (CharacterMap map in list)
            {
                IntIterator keys = map.charMap.keyIterator();
                while (keys.hasNext())
                {
                    int c = keys.next();
                    merged.put(c, map.charMap.get(c));
                }
            }
            return merged;
        }

        public StructuredQName getName() => name;

        /// <summary>Export as a charMap element with an m element (character code, replacement string) for each mapping.</summary>
        public void export(trace.ExpressionPresenter presenter)
        {
            presenter.startElement("charMap");
            presenter.emitAttribute("name", name);
            for (z.IntIterator it = charMap.keyIterator(); it.hasNext();)
            {
                int c = it.next();
                presenter.startElement("m");
                presenter.emitAttribute("c", c.ToString());
                presenter.emitAttribute("s", charMap.get(c));
                presenter.endElement();
            }
            presenter.endElement();
        }

        /// <summary>
        /// Replaces the mapped characters of a string. With insertNulls, each replacement is
        /// enclosed in zero characters, which tell the emitter not to escape it.
        /// </summary>
        public UnicodeString map(UnicodeString input, bool insertNulls)
        {
            bool found = false;
            for (long i = 0; i < input.length() && !found; i++)
            {
                int c = input.codePointAt(i);
                found = c >= min && c <= max && charMap.get(c) != null;
            }
            if (!found)
            {
                return input;
            }
            UnicodeBuilder buffer = new UnicodeBuilder((int)input.length() * 2);
            for (long i = 0; i < input.length(); i++)
            {
                int c = input.codePointAt(i);
                string rep = c >= min && c <= max ? charMap.get(c) : null;
                if (rep == null)
                {
                    buffer.append(c);
                }
                else
                {
                    if (insertNulls)
                    {
                        buffer.append(0);
                    }
                    buffer.append(rep);
                    if (insertNulls)
                    {
                        buffer.append(0);
                    }
                }
            }
            return buffer.toUnicodeString();
        }
    }
}
