using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.functions.registry;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
    /// <summary>
    /// The EXSLT common module (namespace http://exslt.org/common): exsl:node-set, which returns its argument
    /// (there are no result tree fragments to convert since XSLT 2.0), and exsl:object-type.
    /// </summary>
    public class ExsltCommonFunctionSet : BuiltInFunctionSet
    {
        public static readonly NamespaceUri NAMESPACE = NamespaceUri.of("http://exslt.org/common");

        private static readonly ExsltCommonFunctionSet THE_INSTANCE = new ExsltCommonFunctionSet();

        public static ExsltCommonFunctionSet getInstance() => THE_INSTANCE;

        private ExsltCommonFunctionSet()
        {
            register("node-set", 1, e => e.populate(() => new NodeSetFn(), AnyItemType.getInstance(), STAR, 0)
                .arg(0, AnyItemType.getInstance(), STAR, null));
            register("object-type", 1, e => e.populate(() => new ObjectTypeFn(), BuiltInAtomicType.STRING, ONE, 0)
                .arg(0, AnyItemType.getInstance(), STAR, null));
        }

        public override NamespaceUri getNamespace() => NAMESPACE;

        public override string getConventionalPrefix() => "exsl";

        /// <summary>exsl:node-set($x): $x itself.</summary>
        public class NodeSetFn : SystemFunction
        {
            public override Sequence call(XPathContext context, Sequence[] arguments) => arguments[0];
        }

        /// <summary>
        /// exsl:object-type($x): "string", "number" or "boolean" for a single string, numeric or boolean value,
        /// "node-set" for a sequence of nodes (or the empty sequence), otherwise "external".
        /// </summary>
        public class ObjectTypeFn : SystemFunction
        {
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                GroundedValue value = SequenceTool.toGroundedValue(arguments[0].iterate());
                string type = "node-set";
                foreach (Item item in value.asIterable())
                {
                    if (!(item is NodeInfo))
                    {
                        type = "external";
                    }
                }
                if (value.getLength() == 1 && value.head() is AtomicValue a)
                {
                    type = a is NumericValue ? "number" : a is BooleanValue ? "boolean"
                        : a is StringValue ? "string" : "external";
                }
                return new StringValue(type);
            }
        }
    }
}
