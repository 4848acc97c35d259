namespace Saxon.Hej.style
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.serialize;
    using Saxon.Hej.value;
    using Saxon.Hej.z;

    /// <summary>xsl:character-map: characters replaced by strings on serialization, with the maps it uses (use-character-maps) merged in first.</summary>
    public class XSLCharacterMap : StyleElement
    {
        private StructuredQName mapName;
        private readonly List<StructuredQName> used = new List<StructuredQName>();
        /// <summary>
        /// compiling is true only while this map's used maps are being compiled. Meeting it again
        /// through use-character-maps is then a cycle (XTSE1600). compiled turns any later call
        /// into a no-op.
        /// </summary>
        private bool compiling, compiled;

        public override bool isDeclaration() => true;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName n = att.getNodeName();
                switch (n.hasURI(NamespaceUri.NULL) ? n.getLocalPart() : "")
                {
                    case "name": mapName = makeQName(att.getValue(), "XTSE0280", "name"); break;
                    case "use-character-maps":
                        // Splitting with null separators splits on any whitespace, and empty
                        // entries are dropped, so an empty attribute adds no maps.
                        foreach (string s in Whitespace.trim(att.getValue()).Split((char[])null, global::System.StringSplitOptions.RemoveEmptyEntries))
                        {
                            used.Add(makeQName(s, "XTSE1590", "use-character-maps"));
                        }
                        break;
                    default: checkUnknownAttribute(n); break;
                }
            }
            if (mapName == null)
            {
                reportAbsence("name");
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            checkTopLevel("XTSE0010", false);
            checkChildren(child => child is XSLOutputCharacter, "Only xsl:output-character is allowed within xsl:character-map");
            if (mapName != null)
            {
                // Indexed during validate so that compileDeclaration can find any referenced map,
                // whatever order the declarations appear in.
                getPrincipalStylesheetModule().indexCharacterMap(mapName, this);
            }
        }

        public override void compileDeclaration(Compilation compilation, ComponentDeclaration decl)
        {
            // Only the declaration the module indexed under this name is compiled. Any other
            // declaration with the same name returns without registering a map.
            if (compiled || getPrincipalStylesheetModule().getCharacterMapDeclaration(mapName) != this)
            {
                return;
            }
            compiling = true;
            List<CharacterMap> maps = new List<CharacterMap>();
            foreach (StructuredQName u in used)
            {
                XSLCharacterMap m = getPrincipalStylesheetModule().getCharacterMapDeclaration(u);
                if (m == null)
                {
                    // After an error the loop goes on, so every bad reference in the list is
                    // reported.
                    compileError("Unknown character map " + u.getDisplayName(), "XTSE1590");
                }
                else if (m.compiling)
                {
                    compileError("The character map " + u.getDisplayName() + " uses itself", "XTSE1600");
                }
                else
                {
                    // Compiled first so the used map is in the index before the next line fetches
                    // it.
                    m.compileDeclaration(compilation, decl);
                    maps.Add(getPackageData().getCharacterMapIndex().getCharacterMap(u));
                }
            }
            compiling = false;
            compiled = true;
            IntHashMap<string> own = new IntHashMap<string>(16);
            foreach (NodeInfo child in children())
            {
                // Children giving a negative codepoint are skipped.
                if (child is XSLOutputCharacter oc && oc.getCodepoint() >= 0)
                {
                    own.put(oc.getCodepoint(), oc.getReplacement());
                }
            }
            // This map's own characters go last in the list, after the maps it uses, in
            // use-character-maps order.
            maps.Add(new CharacterMap(mapName, own));
            getPackageData().getCharacterMapIndex().putCharacterMap(mapName, new CharacterMap(mapName, maps));
        }
    }
}
