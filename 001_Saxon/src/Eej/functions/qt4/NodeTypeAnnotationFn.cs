/*
 * Reads the schema type annotation of the supplied node and returns it as the record built by
 * SchemaTypeFn.makeSchemaRecord.
 */
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.@value;

namespace Saxon.Eej.functions.qt4;

public class NodeTypeAnnotationFn : SystemFunction {

        public override Sequence call(XPathContext context,
                                                 Sequence[] arguments)
        {
            NodeInfo node = (NodeInfo) arguments[0].head();
            return SchemaTypeFn.makeSchemaRecord(node.getSchemaType());
        }
        
}
