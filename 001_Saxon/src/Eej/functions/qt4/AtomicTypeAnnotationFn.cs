using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4;

/// <summary>fn:atomic-type-annotation: the schema-type-record of the type an atomic value is labelled with.</summary>
public class AtomicTypeAnnotationFn : SystemFunction {
    public override Sequence call(XPathContext context, Sequence[] arguments) {
        return SchemaTypeFn.makeSchemaRecord(((AtomicValue)arguments[0].head()).getItemType());
    }
}
