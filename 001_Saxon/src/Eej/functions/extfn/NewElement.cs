/*
 * Builds a new parentless element node at run time. The first argument gives its name, either as a
 * QName value or as a lexical QName resolved against the static namespace context. The second
 * argument gives its content, which is appended in order. Events pass through a
 * ComplexContentOutputter into a tree builder from the controller, so the outputter must be opened
 * before startElement and closed after endElement.
 */
using Saxon.Hej.expr;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.expr.parser;
using Saxon.Hej.str;

namespace Saxon.Eej.functions.extfn
{
    public class NewElement : SystemFunction {
        public override NodeInfo call(XPathContext context, Sequence[] arguments)  {

            Builder b = context.getController().makeBuilder();
            b.setBaseURI(getStaticBaseUriString());
            ComplexContentOutputter cco = new ComplexContentOutputter(b);
            cco.setSystemId(getStaticBaseUriString());
            cco.setHostLanguage(Saxon.Api.HostLanguage.XSLT);
            cco.open();
            AtomicValue name = (AtomicValue)arguments[0].head();
            StructuredQName sqName;
            if (name is QNameValue) {
                sqName = ((QNameValue) name).getStructuredQName();
            } else {
                sqName = StructuredQName.fromLexicalQName(
                    name.getStringValue(),
                        false,
                        2,
                        getRetainedStaticContext());
            }
            // The element is annotated as untyped, so the result carries no schema type.
            cco.startElement(new FingerprintedQName(
                sqName, context.getNamePool()), Untyped.INSTANCE, Loc.NONE, 0);
            SequenceTool.supply(arguments[1].iterate(), cco.append);
            cco.endElement();
            cco.close();
            return b.getCurrentRoot();
        }
    }
}
