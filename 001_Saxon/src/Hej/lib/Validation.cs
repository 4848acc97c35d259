namespace Saxon.Hej.lib
{
    using Saxon.Ejava.lang;

    /// <summary>The codes of the schema validation modes, and their names as written in exported packages.</summary>
    public static class Validation
    {
        /// <summary>No mode chosen locally: the mode inherited from the caller or the configuration applies.</summary>
        public const int DEFAULT = 0;
        public const int STRICT = 1;
        public const int LAX = 2;
        public const int PRESERVE = 3;
        /// <summary>No validation, and existing type annotations are dropped: the configuration's default mode.</summary>
        public const int STRIP = 4;
        /// <summary>The XQuery name of STRIP.</summary>
        public const int SKIP = STRIP;
        /// <summary>Validation against a named type rather than by element declarations.</summary>
        public const int BY_TYPE = 8;

        private static readonly string[] names = { "default", "strict", "lax", "preserve", "strip" };

        /// <summary>The name of a mode: "strict", "lax", "preserve", "strip", "type" or "default".</summary>
        public static string describe(int validation)
        {
            if (validation == BY_TYPE)
            {
                return "type";
            }
            if (validation < 0 || validation >= names.Length)
            {
                throw new IllegalArgumentException("Unknown validation mode " + validation);
            }
            return names[validation];
        }

        /// <summary>
        /// The code of a mode given by its name (as <see cref="describe"/> writes it, or "skip"), or by its
        /// number, as some exported expressions write it.
        /// </summary>
        public static int getCode(string value)
        {
            string v = value == null ? "" : value.Trim();
            if (v == "skip")
            {
                return SKIP;
            }
            if (v == "type")
            {
                return BY_TYPE;
            }
            int i = global::System.Array.IndexOf(names, v);
            if (i >= 0)
            {
                return i;
            }
            if (int.TryParse(v, out int n) && (n == BY_TYPE || (n >= 0 && n < names.Length)))
            {
                return n;
            }
            throw new IllegalArgumentException("Unknown validation mode '" + value + "'");
        }
    }
}
