namespace Saxon.Api
{
    using System;
    using Saxon.Hej.value;

    /// <summary>The empty sequence.</summary>
    [Serializable]
    public sealed class XdmEmptySequence : XdmValue
    {
        public static readonly XdmEmptySequence Instance = new XdmEmptySequence();

        /// <summary>
        /// Private, so callers use the shared Instance rather than constructing another.
        /// </summary>
        private XdmEmptySequence() : base(EmptySequence.INSTANCE) { }
    }
}
