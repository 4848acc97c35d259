namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.ma.map;
    using Saxon.Hej.om;

    /// <summary>xsl:map-entry: a single-entry map, the key given by the key expression and the value by select or the content.</summary>
    public class XSLMapEntry : StyleElement
    {
        private Expression key, select;

        public override bool isInstruction() => true;

        protected internal override bool mayContainSequenceConstructor() => true;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName n = att.getNodeName();
                switch (n.hasURI(NamespaceUri.NULL) ? n.getLocalPart() : "")
                {
                    case "key": key = makeExpression(att.getValue(), att); break;
                    case "select": select = makeExpression(att.getValue(), att); break;
                    default: checkUnknownAttribute(n); break;
                }
            }
            // key is required; select is optional, and when it is absent the content supplies the
            // value.
            if (key == null)
            {
                reportAbsence("key");
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            // select and content must not both be present; having both raises XTSE3280.
            checkNoSelectAndContent(select, "XTSE3280");
            key = typeCheck("key", key);
            select = typeCheck("select", select);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            // Compiled as a call of map:entry. The value comes from select, or else from the
            // compiled content.
            return makeSystemCall(MapFunctionSet.getInstance(31), "entry", key, select ?? compileSequenceConstructor(exec, decl, false));
        }
    }
}
