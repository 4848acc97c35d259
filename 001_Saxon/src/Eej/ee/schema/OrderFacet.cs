/*
 * Implements a saxon:order facet that requires the items of a list value to be in ascending or
 * descending order. setValue turns the facet's text into a boolean, and getValue turns it back
 * into one of two cached Latin1 strings. checkFacetRestriction runs at schema compile time: a
 * restricted user list type must keep its base's order, and a base that is not a list type is
 * rejected. At validation time testListValue compares each pair of neighbouring items with
 * SimpleTypeComparison. getFacetAsFunctionItem exposes the facet's properties through string-keyed
 * lookup.
 */
using Saxon.Ejava.io;
using Saxon.Ejava.lang;

namespace Saxon.Eej.ee.schema {
    using Configuration = Saxon.Hej.Configuration;
    using Sequence = Saxon.Hej.om.Sequence;
    using ValidationFailure = Saxon.Hej.type.ValidationFailure;
    using SimpleTypeComparison = Saxon.Hej.expr.sort.SimpleTypeComparison;
    using BooleanValue = Saxon.Hej.value.BooleanValue;
    using EmptySequence = Saxon.Hej.value.EmptySequence;
    using Saxon.Hej.value;
    using StringValue = Saxon.Hej.value.StringValue;
    using FunctionItem = Saxon.Hej.om.FunctionItem;
    using SimpleUnaryFunction = Saxon.Hej.functions.SimpleUnaryFunction;
    using AtomicSequence = Saxon.Hej.om.AtomicSequence;
    using SchemaException = Saxon.Hej.type.SchemaException;
    using SimpleType = Saxon.Hej.type.SimpleType;
    using AtomicValue = Saxon.Hej.value.AtomicValue;
    using Latin1 = Saxon.Hej.str.Latin1;
    using UnicodeString = Saxon.Hej.str.UnicodeString;
    using XPathException = Saxon.Hej.trans.XPathException;
    using List = System.Collections.Generic.List<string>;
    /**
     * Schema component representing the saxon:order facet on a list type definition,
     * indicating that the items in a value of the list are required to be ascending or
     * descending
     */

    public class OrderFacet : Facet {
        /// <summary>
        /// Cached so that getValue returns the same instances each time instead of building new
        /// strings.
        /// </summary>
        private static readonly Latin1 U_ASCENDING = Latin1.of("ascending");
        private static readonly Latin1 U_DESCENDING = Latin1.of("descending");

        /// <summary>
        /// Starts false, so a facet whose setValue is never called behaves as descending and
        /// getValue reports "descending".
        /// </summary>
        private bool ascending = false;

        public OrderFacet() : base() { }

        /*@Override*/
        public override string getName() {
            return "order";
        }

        /*@Override*/
        public override UnicodeString getValue() {
            return ascending ? U_ASCENDING : U_DESCENDING;
        }

        /// <summary>
        /// Only the exact, case-sensitive strings "ascending" and "descending" are accepted; any
        /// other string, such as "Ascending", throws a SchemaException.
        /// </summary>
        public void setValue(string value) {
            if ("ascending".Equals(value)) {
                ascending = true;
            } else if ("descending".Equals(value)) {
                ascending = false;
            } else {
                throw new SchemaException("Value of saxon:order facet must be ascending or descending");
            }
        }

        /*@Override*/
        public override void checkFacetRestriction(UserSimpleType /*@NotNull*/ type, SimpleType /*@Nullable*/ @base, SchemaCompiler compiler) {
            // check that a restricted type has the same order, for simplicity
            if (@base is UserListType) {
                // getFacet can return null when the base list type has no order facet; the check
                // below then lets the derived type choose either order.
                OrderFacet baseOrder = (OrderFacet)((UserListType)@base).getFacet(typeof(OrderFacet));
                if (baseOrder is not null) {
                    if (baseOrder.ascending != this.ascending) {
                        // For example, a base declared ascending with a restriction declared
                        // descending fails here.
                        throw new SchemaException("The saxon:order facet cannot be varied in a restricted type");
                    }
                }
            } else if (@base is null || !@base.isListType()) {
                // Any base that is not a list type is rejected, including atomic and
                // union types.
                throw new SchemaException("The saxon:order facet is allowed only on list types");
            }
        }

        /*@Override*/
        public override bool testAtomicValue(AtomicValue value) {
            // Order depends on neighbouring items, so a single atomic value can never break this
            // facet; the real check is in testListValue.
            return true;
        }

        /*@Override*/
        public override bool testListValue(AtomicSequence value) {
            // Holds the item before the current one; it is null only for the first item, so the
            // first item is never compared.
            AtomicValue previousVal = null;
            if (ascending) {
                foreach (AtomicValue av in value) {
                    if (previousVal is not null &&
                            SimpleTypeComparison.getInstance().compareItems(previousVal, av) > 0) {
                        return false;
                    }
                    previousVal = av;
                }
            } else {
                foreach (AtomicValue av in value) {
                    if (previousVal is not null &&
                            SimpleTypeComparison.getInstance().compareItems(previousVal, av) < 0) {
                        return false;
                    }
                    previousVal = av;
                }
            }
            // Also reached for an empty list or a list with one item, since no pair is compared.
            return true;
        }

        /*@Override*/
        public override FunctionItem getFacetAsFunctionItem() {
            return SchemaStructure.accessorFunction((arg) => {
                string key = arg.head().getStringValue();

                switch (key) {
                    case "class":
                        return new StringValue(getName());
                    case "implementation":
                        return new ObjectValue<OrderFacet>(this);
                    case "value":
                        return new StringValue(getValue());
                    case "fixed":
                        return BooleanValue.get(isFixed());
                    default:
                        // Any key not listed, including misspelt ones, gives an empty sequence
                        // instead of an error.
                        return EmptySequence.INSTANCE;
                }
            });
        }
    }
}
