namespace Saxon.Api
{
    using System;

    /// <summary>Predicates on nodes, for selecting the nodes of an axis (see <see cref="XdmNode.Children(Predicate{XdmNode})"/>).</summary>
    public static class Predicates
    {
        /// <summary>True for an item that every one of the predicates accepts.</summary>
        public static Predicate<T> AllOf<T>(params Predicate<T>[] predicates) => item => Array.TrueForAll(predicates, p => p(item));

        public static Predicate<XdmNode> IsProcessingInstruction() => node => node.NodeKind == XdmNodeKind.ProcessingInstruction;

        /// <summary>True for a node with this namespace URI and local name.</summary>
        public static Predicate<XdmNode> HasName(string uri, string localName) =>
            node => node.NodeName != null && node.NodeName.Uri == uri && node.NodeName.LocalName == localName;
    }
}
