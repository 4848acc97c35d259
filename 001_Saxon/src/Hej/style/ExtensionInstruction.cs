namespace Saxon.Hej.style
{
    /// <summary>The base of the elements of extension instructions that this processor implements.</summary>
    public abstract class ExtensionInstruction : StyleElement
    {
        public override bool isInstruction() => true;

        public override bool isInXsltNamespace() => false;
    }
}
