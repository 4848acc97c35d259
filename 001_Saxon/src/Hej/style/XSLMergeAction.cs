namespace Saxon.Hej.style
{
    /// <summary>xsl:merge-action: the sequence constructor evaluated for each group of merged items.</summary>
    public class XSLMergeAction : StyleElement
    {
        protected internal override bool mayContainSequenceConstructor() => true;

        protected internal override bool isPermittedChild(StyleElement parent) => parent is XSLMerge;
    }
}
