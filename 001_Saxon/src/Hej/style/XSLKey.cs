namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.pattern;
    using Saxon.Hej.trans;

    /// <summary>xsl:key: the nodes matching a pattern indexed by the values of the use expression (or content), for the key() function.</summary>
    public class XSLKey : StyleElement
    {
        private StructuredQName keyName;
        private Pattern match;
        private Expression use;
        private string collationName;
        private bool composite;
        private bool rangeKey;

        public override bool isDeclaration() => true;

        protected internal override bool mayContainSequenceConstructor() => true;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName n = att.getNodeName();
                // saxon:range-key is checked first because the switch below maps every namespaced
                // attribute to the empty string and would report it as unknown.
                if (n.hasURI(NamespaceUri.SAXON) && n.getLocalPart() == "range-key")
                {
                    rangeKey = processBooleanAttribute("saxon:range-key", att.getValue());
                    continue;
                }
                switch (n.hasURI(NamespaceUri.NULL) ? n.getLocalPart() : "")
                {
                    case "name": keyName = makeQName(att.getValue(), "XTSE0280", "name"); break;
                    case "match": match = makePattern(att.getValue(), "match"); break;
                    case "use": use = makeExpression(att.getValue(), att); break;
                    case "collation": collationName = att.getValue().Trim(); break;
                    case "composite": composite = processBooleanAttribute("composite", att.getValue()); break;
                    default: checkUnknownAttribute(n); break;
                }
            }
            if (keyName == null)
            {
                reportAbsence("name");
            }
            if (match == null)
            {
                reportAbsence("match");
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            checkTopLevel("XTSE0010", false);
            // Exactly one of a use attribute or content must be present. Having both, or neither,
            // raises XTSE1205.
            if (use != null && hasChildNodes())
            {
                compileError("An xsl:key element with a use attribute must be empty", "XTSE1205");
            }
            else if (use == null && !hasChildNodes())
            {
                compileError("An xsl:key element must have either a use attribute or content", "XTSE1205");
            }
            // Values from use are atomized. When use is absent, this passes null, and the content
            // is compiled later in compileDeclaration.
            use = typeCheck("use", use == null ? null : Atomizer.makeAtomizer(use, null));
            match = (Pattern)typeCheck("match", match);
        }

        public override void compileDeclaration(Compilation compilation, ComponentDeclaration decl)
        {
            // The key value comes from use if it is present, and otherwise from the content.
            Expression body = use ?? compileSequenceConstructor(compilation, decl, false);
            body.setRetainedStaticContext(body.getLocalRetainedStaticContext() ?? makeRetainedStaticContext());
            // A relative collation URI is resolved against the base URI. If that yields null, the
            // name is kept exactly as written.
            string collation = collationName == null ? getDefaultCollationName()
                : Saxon.Callbacks.DirectResourceResolver.makeAbsolute(collationName, getBaseURI())?.ToString() ?? collationName;
            lib.StringCollator collator = getConfiguration().getCollation(collation);
            // With an unknown collation the key is reported as XTSE1210 and is not registered at
            // all.
            if (collator == null)
            {
                compileError("Unknown collation " + collation, "XTSE1210");
                return;
            }
            KeyDefinition keydef = new KeyDefinition(new SymbolicName(StandardNames.XSL_KEY, keyName), match, body, collation, collator);
            keydef.setComposite(composite);
            keydef.setRangeKey(rangeKey);
            keydef.setPackageData(getPackageData());
            keydef.setSystemId(getSystemId());
            keydef.setLineNumber(getLineNumber());
            // Slots for the key's use expression or content are numbered from 0 in the key
            // definition's own frame.
            allocateSlots(body, 0, keydef.getStackFrameMap());
            try
            {
                // A failure when adding the definition to the key manager is reported as a compile
                // error on this element.
                getPackageData().getKeyManager().addKeyDefinition(keyName, keydef, true, getConfiguration());
            }
            catch (XPathException e)
            {
                compileError(e);
            }
        }
    }
}
