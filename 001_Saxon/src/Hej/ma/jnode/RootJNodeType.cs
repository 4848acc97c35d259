namespace Saxon.Hej.ma.jnode
{
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>The type of the root JNodes whose content matches a sequence type.</summary>
    public class RootJNodeType : AnyJNodeType
    {
        private readonly SequenceType contentType;

        public RootJNodeType(SequenceType contentType)
        {
            this.contentType = contentType;
        }

        public SequenceType getContentType() => contentType;

        /// <summary>
        /// Both conditions must hold: the item must be a root JNode, and its content must match the
        /// content type.
        /// </summary>
        public override bool matches(Item item) => item is RootJNode root && contentType.matches(root.getContent(), null);

        /// <summary>
        /// 0 ranks this type above jnode(), which has -0.5.
        /// </summary>
        public override double getDefaultPriority() => 0;

        public override string ToString() => "jnode(root, " + contentType + ")";
    }
}
