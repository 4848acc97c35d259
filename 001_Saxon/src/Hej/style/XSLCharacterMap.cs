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
        }

        public override void compileDeclaration(Compilation compilation, ComponentDeclaration decl)
        {
            List<CharacterMap> maps = new List<CharacterMap>();
            foreach (StructuredQName u in used)
            {
                CharacterMap m = getPackageData().getCharacterMapIndex().getCharacterMap(u);
                if (m == null)
                {
                    compileError("Unknown character map " + u.getDisplayName() + " (it must be declared before it is used)", "XTSE1590");
                }
                else
                {
                    maps.Add(m);
                }
            }
            IntHashMap<string> own = new IntHashMap<string>(16);
            foreach (NodeInfo child in children())
            {
                if (child is XSLOutputCharacter oc && oc.getCodepoint() >= 0)
                {
                    own.put(oc.getCodepoint(), oc.getReplacement());
                }
            }
            maps.Add(new CharacterMap(mapName, own));
            getPackageData().getCharacterMapIndex().putCharacterMap(mapName, new CharacterMap(mapName, maps));
        }
    }
}
