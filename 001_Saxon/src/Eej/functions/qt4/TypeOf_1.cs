/*
 * Builds a string describing the type of a sequence. typeOf walks the sequence once, asks itemType
 * for a name for each item, and records the distinct names in first-seen order; nodeKind supplies
 * the names for XML nodes. The number of items and the number of distinct names then choose the
 * form of the result.
 */
using System.Collections.Generic;
using System.Text;
using Saxon.Eej.functions.qt4.pin;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4
{
    /// <summary>This class implements the fn:type-of() function, a function defined in XPath 4.0 </summary>
    public class TypeOf_1 : SystemFunction
    {
        /// <exception cref="XPathException"/>
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            // The description is returned as a single xs:string.
            return new StringValue(typeOf(arguments[0]));
        }

        /// <exception cref="XPathException"/>
        private static string typeOf(Sequence value)
        {
            SequenceIterator iterator = value.iterate();
            int length = 0;
            Item item;
            string next = null;
            // The set detects repeated names, while the list keeps first-seen order for the union
            // form. next always holds the name of the latest item.
            ISet<string> itemTypes = new HashSet<string>();
            IList<string> itemTypesList = new List<string>();
            while ((item = iterator.next()) != null)
            {
                length++;
                if (itemTypes.Add(next = itemType(item)))
                {
                    itemTypesList.Add(next);
                }
            }

            if (length == 0)
            {
                return "empty-sequence()";
            }

            if (length == 1)
            {
                return next;
            }

            // With several items of one type, such as (1, 2, 3), the result is xs:integer+.
            if (itemTypes.Count == 1)
            {
                return next + "+";
            }

            // Mixed types are joined in first-seen order: (1, "a", 2) gives
            // (xs:integer|xs:string)+.
            var sb = new Saxon.Ejava.lang.StringBuilder();
            foreach (string type in itemTypesList)
            {
                if (!(sb.isEmpty()))
                {
                    sb.append("|");
                }

                sb.append(type);
            }

            return "(" + sb + ")+";
        }

        /// <returns>the type name of an item</returns>
        /// <exception cref="XPathException"/>
        private static string itemType(Item it)
        {
            switch (it.getGenre())
            {
                case Genre.XNODE:
                    return nodeKind((NodeInfo)it);
                case Genre.JNODE:
                    return "jnode()";
                case Genre.ATOMIC:
                    {
                        var typeName = ((AtomicValue)it).getItemType();
                        // Anonymous atomic types are replaced by their nearest named ancestor
                        // type, so the name reported is always that of a named type.
                        while (typeName.isAnonymousType())
                        {
                            typeName = (AtomicType)typeName.getBaseType();
                        }

                        var type = typeName.getTypeName();
                        // Types in the XML Schema namespace use the xs: prefix; any other type
                        // name is written in EQName form, Q{uri}local.
                        if (type.hasURI(Saxon.Hej.om.NamespaceUri.SCHEMA))
                        {
                            return "xs:" + type.getLocalPart();
                        }

                        return type.getEQName();
                    }

                case Genre.MAP:
                    return "map(*)";
                case Genre.ARRAY:
                    return "array(*)";
                case Genre.FUNCTION:
                    return "fn(*)";
                default:
                    // Items of any other genre are described by their .NET runtime type name.
                    return getClassName(it.GetType());
            }
        }

        private static string getClassName(System.Type theClass)
        {
            return theClass.ToString();
        }

        public static string nodeKind(NodeInfo node)
        {
            switch (node.getNodeKind())
            {
                case Saxon.Hej.type.gnode.NodeKind.DOCUMENT:
                    return "document-node()";
                case Saxon.Hej.type.gnode.NodeKind.ELEMENT:
                    return "element()";
                case Saxon.Hej.type.gnode.NodeKind.ATTRIBUTE:
                    return "attribute()";
                case Saxon.Hej.type.gnode.NodeKind.TEXT:
                    return "text()";
                case Saxon.Hej.type.gnode.NodeKind.COMMENT:
                    return "comment()";
                case Saxon.Hej.type.gnode.NodeKind.PROCESSING_INSTRUCTION:
                    return "processing-instruction()";
                default:
                    // Any node kind not listed above is reported as namespace-node().
                    return "namespace-node()";
            }
        }
    }
}
