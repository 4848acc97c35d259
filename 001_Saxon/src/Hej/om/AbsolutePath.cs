namespace Saxon.Hej.om
{
    using System.Collections.Generic;
    using System.Text;
    using Saxon.Hej.tree.util;
    using Type = Saxon.Hej.type.Type;

    /// <summary>
    /// The path from the root of a tree to a node, as a list of steps each holding a node kind, a
    /// name and a position among the preceding siblings of the same kind and name. It prints as
    /// an XPath expression such as <c>/a[1]/b[2]/@c</c>.
    /// </summary>
    public class AbsolutePath
    {
        private sealed class PathElement
        {
            internal readonly int kind;
            internal readonly NodeName name;
            internal readonly int index;

            internal PathElement(int kind, NodeName name, int index)
            {
                this.kind = kind;
                this.name = name;
                this.index = index;
            }
        }

        private readonly List<PathElement> path;

        private AbsolutePath(List<PathElement> path)
        {
            this.path = path;
        }

        /// <summary>A path of elements, given outermost first by name and position among same-named siblings.</summary>
        public AbsolutePath(IEnumerable<(NodeName name, int index)> elements)
        {
            path = new List<PathElement>();
            foreach (var (name, index) in elements)
            {
                path.Add(new PathElement(Type.ELEMENT, name, index));
            }
        }

        /// <summary>The path from the root of the node's tree to the node.</summary>
        public static AbsolutePath pathToNode(NodeInfo node)
        {
            List<PathElement> steps = new List<PathElement>();
            for (NodeInfo n = node; n != null && n.getNodeKind() != Type.DOCUMENT; n = (NodeInfo)n.getParent())
            {
                int kind = n.getNodeKind();
                bool named = kind == Type.ELEMENT || kind == Type.ATTRIBUTE || kind == Type.PROCESSING_INSTRUCTION || kind == Type.NAMESPACE;
                NodeName name = named ? new FingerprintedQName(n.getPrefix(), n.getNamespaceUri(), n.getLocalPart()) : null;
                int index = kind == Type.ATTRIBUTE || kind == Type.NAMESPACE ? 1 : Navigator.getNumberSimple(n, null);
                steps.Add(new PathElement(kind, name, index));
            }
            steps.Reverse();
            return new AbsolutePath(steps);
        }

        /// <summary>Makes the path end at the named attribute of its last element (replacing any attribute it already ends with).</summary>
        public void appendAttributeName(NodeName attributeName)
        {
            if (path.Count > 0 && path[path.Count - 1].kind == Type.ATTRIBUTE)
            {
                path.RemoveAt(path.Count - 1);
            }
            path.Add(new PathElement(Type.ATTRIBUTE, attributeName, 1));
        }

        /// <summary>The path with names written as lexical QNames.</summary>
        public override string ToString() => write(false);

        /// <summary>The path with names in a namespace written as <c>Q{uri}local</c>.</summary>
        public string getPathUsingUris() => write(true);

        private string write(bool uris)
        {
            StringBuilder sb = new StringBuilder();
            foreach (PathElement step in path)
            {
                sb.Append('/');
                switch (step.kind)
                {
                    case Type.ELEMENT:
                        sb.Append(nameOf(step.name, uris)).Append('[').Append(step.index).Append(']');
                        break;
                    case Type.ATTRIBUTE:
                        sb.Append('@').Append(nameOf(step.name, uris));
                        break;
                    case Type.TEXT:
                        sb.Append("text()[").Append(step.index).Append(']');
                        break;
                    case Type.COMMENT:
                        sb.Append("comment()[").Append(step.index).Append(']');
                        break;
                    case Type.PROCESSING_INSTRUCTION:
                        sb.Append("processing-instruction(").Append(step.name.getLocalPart()).Append(")[").Append(step.index).Append(']');
                        break;
                    case Type.NAMESPACE:
                        sb.Append("namespace::").Append(step.name.getLocalPart().Length == 0 ? "*[not(local-name())]" : step.name.getLocalPart());
                        break;
                }
            }
            return sb.Length == 0 ? "/" : sb.ToString();
        }

        private static string nameOf(NodeName name, bool uris) =>
            uris && !name.getNamespaceUri().isEmpty() ? "Q{" + name.getURI() + "}" + name.getLocalPart() : name.getDisplayName();
    }
}
