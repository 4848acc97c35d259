/*
 * Compiles the node in the first argument as a single-package XSLT stylesheet and returns the
 * result wrapped as an object item. Compiler settings start from the configuration's XSLT
 * defaults, and the caller's error reporter and resource resolver are attached before compilation.
 */
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
    /// <summary>
    /// Saxon extension function saxon:compile-stylesheet
    /// </summary>
    public class CompileStylesheet : SystemFunction
    {

        public override ObjectValue<PreparedStylesheet> call(XPathContext context, Sequence[] arguments) {
            NodeInfo styleNode = (NodeInfo) arguments[0].head();
            Configuration config = context.getConfiguration();
            // The compiler info is built from the defaults, so the two setters below act on this
            // instance rather than on the configuration's default object.
            CompilerInfo info = new CompilerInfo(config.getDefaultXsltCompilerInfo());
            info.setErrorReporter(context.getErrorReporter());
            info.setResourceResolver(context.getResourceResolver());
            PreparedStylesheet pss =
                    Compilation.compileSingletonPackage(config, info, styleNode.asActiveSource());
            return new ObjectValue<PreparedStylesheet>(pss, typeof(PreparedStylesheet));
        }
    }

}
