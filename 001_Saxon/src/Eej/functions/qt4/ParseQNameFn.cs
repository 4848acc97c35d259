/*
 * Builds xs:QName values from lexical names. call and its elaborated form resolve a prefixed name
 * against the retained static context and return empty for an empty input. expandedQName pairs a
 * lexical name with an explicit namespace string.
 */
using Saxon.Hej.expr;
using Saxon.Hej.expr.elab;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.tree.iter;
using Saxon.Hej.trans;
using Saxon.Hej.@value;

namespace Saxon.Eej.functions.qt4;

public class ParseQNameFn : SystemFunction
    {

        /// <summary>
        /// The namespace may be null, in which case null is passed to NamespaceUri.of. The prefix
        /// is kept as written, and a non-empty prefix must be a valid NCName.
        /// </summary>
        public static QNameValue expandedQName(StringValue @namespace, StringValue lexical) {
            string uri;
            if (@namespace == null) {
                uri = null;
            } else {
                uri = @namespace.getStringValue();
            }
            try {
                string[] parts = NameChecker.getQNameParts(lexical.getStringValue());

                if (parts[0].Length != 0 && !NameChecker.isValidNCName(parts[0])) {
                    throw new XPathException("Malformed prefix in QName: '" + parts[0] + "'", "FOCA0002");
                }
                return new QNameValue(parts[0], NamespaceUri.of(uri), parts[1], BuiltInAtomicType.QNAME, true);
            } catch (QNameException e) {
                throw new XPathException(e.Message, "FOCA0002");
            } catch (XPathException e) {

                throw e.replacingErrorCode("FORG0001", "FOCA0002");
            }
        }

        public override Sequence call(XPathContext context, Sequence[] arguments) {
            StringValue s = (StringValue) arguments[0].head();
            if (s == null) {
                return EmptySequence.INSTANCE;
            }
            // Whitespace around the string is trimmed before the name is resolved against the
            // namespaces of the retained static context.
            return new QNameValue(StructuredQName.fromLexicalQName(
                    Whitespace.trim(s.getStringValue()),
                    false,
                    2,
                    getRetainedStaticContext()), BuiltInAtomicType.QNAME);
        }

        public override Elaborator getElaborator() {
            return new ParseQNameFnElaborator();
        }

        /// <summary>
        /// Compiled form of call. The argument evaluator and the namespace resolver are obtained
        /// once at elaboration. The returned closure only evaluates the argument and builds the
        /// QName, returning null for an empty argument.
        /// </summary>
        private class ParseQNameFnElaborator : ItemElaborator {


            public override ItemEvaluator elaborateForItem() {
                var fn = (SystemFunctionCall)getExpression();
                var arg0eval = fn.getArg(0).makeElaborator().elaborateForItem();
                NamespaceResolver resolver = fn.getRetainedStaticContext();
                return context => {
                    Item s = arg0eval(context);
                    if (s == null) {
                        return null;
                    }
                    return new QNameValue(StructuredQName.fromLexicalQName(
                            s.getStringValue(),
                            false,
                            2,
                            resolver), BuiltInAtomicType.QNAME);
                };
            }
        }
    }
