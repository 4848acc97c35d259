/*
 * Returns the schema type of a node, or the item type of an atomic value, as a function item, and
 * returns an empty sequence for an empty argument, a node with no schema type or any other kind of
 * item.
 */
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;


namespace Saxon.Eej.ee.extfn {


public class SchemaTypeFn : SystemFunction
{

    public override Sequence call(XPathContext context, Sequence[] arguments)
    {
        Item item = arguments[0].head();
        if (item == null) {
            return EmptySequence.INSTANCE;
        } else if (item is NodeInfo) {
            SchemaType type = ((NodeInfo) item).getSchemaType();
            if (type == null) {
                return EmptySequence.INSTANCE;
            } else {
                return type.getComponentAsFunction();
            }
        } else if (item is AtomicValue) {
            return ((AtomicValue)item).getItemType().getComponentAsFunction();
        } else {
            return EmptySequence.INSTANCE;
        }
    }

}


}
