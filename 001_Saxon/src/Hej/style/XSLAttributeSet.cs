namespace Saxon.Hej.style
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// An xsl:attribute-set declaration. All the declarations of one name make one attribute set,
    /// whose body is theirs in order of import precedence (then declaration order), each body being
    /// its use-attribute-sets followed by its xsl:attribute children.
    /// </summary>
    public class XSLAttributeSet : StyleElement
    {
        private StructuredQName setName;
        private List<StructuredQName> usedSets = new List<StructuredQName>();
        private Expression compiledBody;

        public override bool isDeclaration() => true;

        public override void index(ComponentDeclaration decl, PrincipalStylesheetModule top)
        {
            string name = getAttributeValue(NamespaceUri.NULL, "name");
            if (name == null)
            {
                reportAbsence("name");
                return;
            }
            setName = makeQName(name, "XTSE0280", "name");
            // Every declaration with this name is indexed under it, so several declarations
            // combine into one attribute set.
            top.indexAttributeSet(decl, setName);
        }

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName name = att.getNodeName();
                switch (name.hasURI(NamespaceUri.NULL) ? name.getLocalPart() : "")
                {
                    case "name": break;
                    case "use-attribute-sets":
                        // The list is whitespace-separated. An empty value adds no names, and each
                        // token must be a QName (XTSE0710).
                        foreach (string s in Whitespace.trim(att.getValue()).Split((char[])null, global::System.StringSplitOptions.RemoveEmptyEntries))
                        {
                            usedSets.Add(makeQName(s, "XTSE0710", "use-attribute-sets"));
                        }
                        break;
                    case "visibility": interpretVisibilityValue(att.getValue(), false); break;
                    case "streamable": processBooleanAttribute("streamable", att.getValue()); break;
                    default: checkUnknownAttribute(name); break;
                }
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            checkTopLevel("XTSE0010", true);
            checkChildren(child => child is XSLAttribute, "Only xsl:attribute is allowed within xsl:attribute-set");
            // This sees only the set's own list, so it catches a set naming itself directly.
            if (usedSets.Contains(setName))
            {
                compileError("Attribute set " + setName.getDisplayName() + " uses itself", "XTSE0720");
            }
        }

        /// <summary>The compiled body of this declaration, for the attribute set of its name.</summary>
        public Expression getCompiledBody() => compiledBody;

        public override void compileDeclaration(Compilation compilation, ComponentDeclaration decl)
        {
            // Used sets come first and the set's own xsl:attribute children last. A later
            // attribute of the same name replaces an earlier one, so the set's own attributes win.
            List<Expression> list = makeUseAttributeSets(this, usedSets);
            list.Add(compileSequenceConstructor(compilation, decl, false));
            compiledBody = Block.makeBlock(list);
            // The body keeps this element's static context.
            compiledBody.setRetainedStaticContext(makeRetainedStaticContext());
        }

        /// <summary>The instructions adding the attributes of the named attribute sets (XTSE0710 for an unknown name).</summary>
        public static List<Expression> makeUseAttributeSets(StyleElement element, List<StructuredQName> names)
        {
            List<Expression> list = new List<Expression>();
            foreach (StructuredQName name in names)
            {
                AttributeSet target = element.getPrincipalStylesheetModule().getAttributeSet(name);
                // An unknown name is reported and skipped, so the remaining names are still
                // compiled.
                if (target == null)
                {
                    element.compileError("Unknown attribute set " + name.getDisplayName(), "XTSE0710");
                    continue;
                }
                UseAttributeSet use = new UseAttributeSet(name, target);
                // The instruction carries the location of the element that names the set.
                use.setLocation(element.allocateLocation());
                list.Add(use);
            }
            return list;
        }
    }
}
