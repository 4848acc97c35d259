namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.ma.map;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>xsl:map: a map made by merging the maps its content delivers (typically from xsl:map-entry); duplicate keys are an error.</summary>
    public class XSLMap : StyleElement
    {
        public override bool isInstruction() => true;

        protected internal override bool mayContainSequenceConstructor() => true;

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            GeneralMapBuilder options = AbstractFixedMap.getBuilder(31);
            options.put(new StringValue("duplicates"), new StringValue("reject"));
            options.put(new StringValue(MapFunctionSet.MapMerge.ERROR_CODE_OPTION), new StringValue("XTDE3365"));
            return makeSystemCall(MapFunctionSet.getInstance(31), "merge", compileSequenceConstructor(exec, decl, false), Literal.makeLiteral(options.getCompletedMap()));
        }
    }
}
