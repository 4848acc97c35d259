using System.Linq;
using Saxon.Ejava.lang;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// A Symbol Space is an abstraction that represents one of the different namespaces
    /// of identifiers in the spec. It encodes which types of identifiers can be
    /// directly compared to each other. There is no relationship between the validity
    /// of a name in one symbol space vs the validity in another. For example, there can
    /// be an element, an attribute and a type with all the same name and it is all completely legal.
    /// The content of this class is straight from the Schema validation spec.
    /// </summary>
    public abstract class SymbolSpace
    {
        /// <summary>
        /// The codes run from 801 to 807. getSymbolSpaceName rejects anything outside this set.
        /// </summary>
        public const int ELEMENT = 801;
        public const int ATTRIBUTE = 802;
        public const int TYPE = 803;
        public const int GROUP = 804;
        public const int ATTRIBUTE_GROUP = 805;
        public const int NOTATION = 806;
        public const int IDENTITY_CONSTRAINT = 807;

        private SymbolSpace() {
        }

        public static string getSymbolSpaceName(int space) {
            switch (space) {
                case SymbolSpace.ELEMENT: {
                    return "element";
                }
                case SymbolSpace.ATTRIBUTE: {
                    return "attribute";
                }
                case SymbolSpace.TYPE: {
                    return "type";
                }
                case SymbolSpace.GROUP: {
                    return "group";
                }
                case SymbolSpace.ATTRIBUTE_GROUP: {
                    return "attributeGroup";
                }
                case SymbolSpace.NOTATION: {
                    return "notation";
                }
                case SymbolSpace.IDENTITY_CONSTRAINT: {
                    return "identityConstraint";
                }
                default: {
                    throw new IllegalArgumentException();
                }
            }
        }

    }
}
