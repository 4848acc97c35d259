/*
 * Returns the root JNode obtained from the map or array given as the first argument.
 */
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.ma;
using Saxon.Hej.om;
using Saxon.Hej.@value;

namespace Saxon.Eej.functions.qt4;

public class JTreeFn : SystemFunction {

    public override Sequence call(XPathContext context, Sequence[] arguments)  {
        MapOrArray array = (MapOrArray) arguments[0].head();
        return array.obtainRootJNode();
    }
            
}
