namespace Saxon.Hej.functions
{
    using System;
    using Saxon.Hej.expr;
    using Saxon.Hej.functions.registry;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// The functions in the math: namespace (pi, exp, exp10, log, log10, pow, sqrt and the trigonometric
    /// functions), computed in IEEE double arithmetic; XPath 4.0 adds e and the hyperbolic functions.
    /// </summary>
    public class MathFunctionSet : BuiltInFunctionSet
    {
        private static readonly NamespaceUri MATH = NamespaceUri.of(NamespaceConstant.MATH);
        /// <summary>
        /// Two shared instances are built once. The 40 set holds everything in the 31 set.
        /// </summary>
        private static readonly MathFunctionSet THE_INSTANCE_31 = new MathFunctionSet(31);
        private static readonly MathFunctionSet THE_INSTANCE_40 = new MathFunctionSet(40);

        /// <summary>The set for a language version (31, 40, ...).</summary>
        public static MathFunctionSet getInstance(int version) => version >= 40 ? THE_INSTANCE_40 : THE_INSTANCE_31;

        private MathFunctionSet(int version)
        {
            // Zero-arity functions ignore both operands; MathFn passes 0 for each.
            register("pi", 0, e => e.populate(() => new MathFn((x, y) => Math.PI), BuiltInAtomicType.DOUBLE, ONE, 0));
            unary("exp", Math.Exp);
            unary("exp10", x => Math.Pow(10, x));
            unary("log", Math.Log);
            unary("log10", Math.Log10);
            unary("sqrt", Math.Sqrt);
            unary("sin", Math.Sin);
            unary("cos", Math.Cos);
            unary("tan", Math.Tan);
            unary("asin", Math.Asin);
            unary("acos", Math.Acos);
            unary("atan", Math.Atan);
            // The first argument is an optional double, and an empty one gives an empty result.
            // The second argument must be exactly one numeric value.
            register("pow", 2, e => e.populate(() => new MathFn(Math.Pow), BuiltInAtomicType.DOUBLE, OPT, 0)
                .arg(0, BuiltInAtomicType.DOUBLE, OPT, EMPTY)
                .arg(1, NumericType.getInstance(), ONE, null));
            // atan2 requires both arguments and always returns exactly one double.
            register("atan2", 2, e => e.populate(() => new MathFn(Math.Atan2), BuiltInAtomicType.DOUBLE, ONE, 0)
                .arg(0, BuiltInAtomicType.DOUBLE, ONE, null)
                .arg(1, BuiltInAtomicType.DOUBLE, ONE, null));
            if (version >= 40)
            {
                register("e", 0, e => e.populate(() => new MathFn((x, y) => Math.E), BuiltInAtomicType.DOUBLE, ONE, 0));
                unary("sinh", Math.Sinh);
                unary("cosh", Math.Cosh);
                unary("tanh", Math.Tanh);
            }
        }

        private void unary(string name, Func<double, double> f)
        {
            // Unary functions ignore the second operand. An empty argument gives an empty result.
            register(name, 1, e => e.populate(() => new MathFn((x, y) => f(x)), BuiltInAtomicType.DOUBLE, OPT, 0)
                .arg(0, BuiltInAtomicType.DOUBLE, OPT, EMPTY));
        }

        public override NamespaceUri getNamespace() => MATH;

        public override string getConventionalPrefix() => "math";

        /// <summary>A math: function of up to two numeric arguments; an empty first argument gives the empty sequence.</summary>
        public class MathFn : SystemFunction
        {
            private readonly Func<double, double, double> function;

            public MathFn(Func<double, double, double> function)
            {
                this.function = function;
            }

            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                if (arguments.Length == 0)
                {
                    return new DoubleValue(function(0, 0));
                }
                // An empty first argument gives the empty sequence before the second argument is
                // read.
                if (!(arguments[0].head() is NumericValue x))
                {
                    return EmptySequence.getInstance();
                }
                // Unary functions have no second argument, so y is 0 and never used.
                double y = arguments.Length > 1 ? ((NumericValue)arguments[1].head()).getDoubleValue() : 0;
                // IEEE double rules apply: NaN and infinities propagate, so sqrt(-1) is NaN and
                // log(0) is -INF.
                return new DoubleValue(function(x.getDoubleValue(), y));
            }
        }
    }
}
