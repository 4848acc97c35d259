namespace Saxon.Hej.om
{
    using Saxon.Hej.trans;

    /// <summary>The XPath axes: their numbers, names and properties.</summary>
    public static class AxisInfo
    {
        public const int ANCESTOR = 0;
        public const int ANCESTOR_OR_SELF = 1;
        public const int ATTRIBUTE = 2;
        public const int CHILD = 3;
        public const int DESCENDANT = 4;
        public const int DESCENDANT_OR_SELF = 5;
        public const int FOLLOWING = 6;
        public const int FOLLOWING_SIBLING = 7;
        public const int NAMESPACE = 8;
        public const int PARENT = 9;
        public const int PRECEDING = 10;
        public const int PRECEDING_SIBLING = 11;
        public const int SELF = 12;
        public const int FOLLOWING_OR_SELF = 13;
        public const int FOLLOWING_SIBLING_OR_SELF = 14;
        public const int PRECEDING_OR_SELF = 15;
        public const int PRECEDING_SIBLING_OR_SELF = 16;

        public static readonly string[] axisName = {
            "ancestor", "ancestor-or-self", "attribute", "child", "descendant", "descendant-or-self",
            "following", "following-sibling", "namespace", "parent", "preceding", "preceding-sibling", "self",
            "following-or-self", "following-sibling-or-self", "preceding-or-self", "preceding-sibling-or-self"
        };

        /// <summary>True for the axes that deliver nodes in document order.</summary>
        public static readonly bool[] isForwards = {
            false, false, true, true, true, true, true, true, true, true, false, false, true,
            true, true, false, false
        };

        /// <summary>True for the axes that select only nodes within the subtree rooted at the context node.</summary>
        public static readonly bool[] isSubtreeAxis = {
            false, false, true, true, true, true, false, false, true, false, false, false, true,
            false, false, false, false
        };

        // node kinds, as in Saxon.Hej.type.Type
        private const short ELEMENT_KIND = 1, ATTRIBUTE_KIND = 2, TEXT_KIND = 3, PI_KIND = 7, COMMENT_KIND = 8,
            DOCUMENT_KIND = 9, NAMESPACE_KIND = 13;

        /// <summary>The kind of node that a name test on the axis selects: attributes, namespaces, else elements.</summary>
        public static readonly short[] principalNodeType = {
            ELEMENT_KIND, ELEMENT_KIND, ATTRIBUTE_KIND, ELEMENT_KIND, ELEMENT_KIND, ELEMENT_KIND, ELEMENT_KIND,
            ELEMENT_KIND, NAMESPACE_KIND, ELEMENT_KIND, ELEMENT_KIND, ELEMENT_KIND, ELEMENT_KIND,
            ELEMENT_KIND, ELEMENT_KIND, ELEMENT_KIND, ELEMENT_KIND
        };

        /// <summary>The axis number for an axis name; XPST0003 if there is no such axis.</summary>
        public static int getAxisNumber(string name)
        {
            int n = System.Array.IndexOf(axisName, name);
            if (n < 0)
            {
                throw new XPathException("Unknown axis name: " + name, "XPST0003");
            }
            return n;
        }

        /// <summary>True if the axis selects nothing, whatever the tree, from a node of the given kind.</summary>
        public static bool isAlwaysEmpty(int axis, int nodeKind)
        {
            switch (nodeKind)
            {
                case DOCUMENT_KIND:
                    return axis == ANCESTOR || axis == ATTRIBUTE || axis == NAMESPACE || axis == PARENT
                        || axis == FOLLOWING || axis == FOLLOWING_SIBLING || axis == PRECEDING || axis == PRECEDING_SIBLING;
                case ATTRIBUTE_KIND:
                case NAMESPACE_KIND:
                    return axis == CHILD || axis == DESCENDANT || axis == ATTRIBUTE || axis == NAMESPACE
                        || axis == FOLLOWING_SIBLING || axis == PRECEDING_SIBLING;
                case TEXT_KIND:
                case PI_KIND:
                case COMMENT_KIND:
                    return axis == CHILD || axis == DESCENDANT || axis == ATTRIBUTE || axis == NAMESPACE;
                default:
                    return false;
            }
        }
    }
}
