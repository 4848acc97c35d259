namespace Saxon.Api
{
    using System;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>
    /// A single item: a sequence of length one. Atomic values and nodes have their own subclasses;
    /// items of other kinds are represented by this class itself.
    /// </summary>
    [Serializable]
    public class XdmItem : XdmValue
    {
        internal XdmItem(Item item) : base(item) { }

        /// <summary>Wrap an engine item in the subclass that matches its kind (null stays null).</summary>
        internal static XdmItem WrapItem(Item item)
        {
            switch (item)
            {
                case null:
                    return null;
                case AtomicValue a:
                    return new XdmAtomicValue(a);
                case NodeInfo n:
                    return new XdmNode(n);
                default:
                    return new XdmItem(item);
            }
        }
    }
}
