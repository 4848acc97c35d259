namespace Saxon.Hej.functions
{
    using System;
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.util;
    using Saxon.Hej.value;
    using Type = Saxon.Hej.type.Type;

    /// <summary>
    /// fn:path($node): a path expression that selects the node from the root of its tree, with names
    /// written as EQNames (<c>/Q{}a[1]/@b</c>); a tree whose root is not a document node starts with
    /// <c>Q{http://www.w3.org/2005/xpath-functions}root()</c>.
    /// </summary>
    public class PathFn : SystemFunction
    {
        /// <summary>The options of the 4.0 function: origin (the path is then relative to that ancestor), lexical (names as lexical QNames, with the prefixes given in namespaces or else the node's own) and indexes (positional predicates).</summary>
        public static OptionsParameter getOptionDetails()
        {
            OptionsParameter op = new OptionsParameter(40);
            op.addAllowedOption("origin", SequenceType.OPTIONAL_NODE);
            op.addAllowedOption("lexical", SequenceType.SINGLE_BOOLEAN, BooleanValue.FALSE);
            op.addAllowedOption("namespaces", SequenceType.one(new ma.map.MapType(type.BuiltInAtomicType.STRING, SequenceType.SINGLE_STRING)), ma.map.EmptyMap.INSTANCE_40);
            op.addAllowedOption("indexes", SequenceType.SINGLE_BOOLEAN, BooleanValue.TRUE);
            return op;
        }

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            NodeInfo node = (NodeInfo)arguments[0].head();
            if (node == null)
            {
                return EmptySequence.getInstance();
            }
            IDictionary<string, GroundedValue> o = arguments.Length > 1 && getDetails().optionDetails != null
                ? getDetails().optionDetails.processSuppliedOptions((ma.map.MapItem)arguments[1].head(), context, 40) : null;
            NodeInfo origin = o != null && o.TryGetValue("origin", out GroundedValue og) ? (NodeInfo)og.head() : null;
            Func<NodeInfo, string> name = o != null && ((BooleanValue)o["lexical"].head()).getBooleanValue() ? n => lexicalName(n, (ma.map.MapItem)o["namespaces"].head())
                : n => "Q{" + n.getNamespaceUri() + "}" + n.getLocalPart();
            bool indexes = o == null || ((BooleanValue)o["indexes"].head()).getBooleanValue();
            string path = "";
            for (; node.getParent() is NodeInfo parent && !node.Equals(origin); node = parent)
            {
                path = "/" + step(node, name, indexes, context) + path;
            }
            if (origin != null)
            {
                return node.Equals(origin) ? new StringValue(path.Length == 0 ? "." : path.Substring(1))
                    : throw new XPathException("The origin given to path() is not an ancestor of the node", "FOPA0001", context);
            }
            if (node.getNodeKind() == Type.DOCUMENT)
            {
                return new StringValue(path.Length == 0 ? "/" : path);
            }
            return new StringValue("Q{" + NamespaceUri.FN + "}root()" + path);
        }

        /// <summary>The name as a lexical QName, with the prefix the namespaces map binds to its URI, or else its own.</summary>
        private static string lexicalName(NodeInfo node, ma.map.MapItem namespaces)
        {
            foreach (ma.map.KeyValuePair pair in namespaces.keyValuePairs())
            {
                if (pair.value.getStringValue() == node.getURI())
                {
                    string prefix = pair.key.getStringValue();
                    return prefix.Length == 0 ? node.getLocalPart() : prefix + ":" + node.getLocalPart();
                }
            }
            return node.getDisplayName();
        }

        private static string step(NodeInfo node, Func<NodeInfo, string> name, bool indexes, XPathContext context)
        {
            string index = indexes ? "[" + Navigator.getNumberSimple(node, context) + "]" : "";
            switch (node.getNodeKind())
            {
                case Type.ELEMENT:
                    return name(node) + index;
                case Type.ATTRIBUTE:
                    return "@" + (node.getNamespaceUri().isEmpty() ? node.getLocalPart() : name(node));
                case Type.TEXT:
                    return "text()" + index;
                case Type.COMMENT:
                    return "comment()" + index;
                case Type.PROCESSING_INSTRUCTION:
                    return "processing-instruction(" + node.getLocalPart() + ")" + index;
                default:
                    return node.getLocalPart().Length > 0 ? "namespace::" + node.getLocalPart()
                        : "namespace::*[Q{" + NamespaceUri.FN + "}local-name()=\"\"]";
            }
        }
    }
}
