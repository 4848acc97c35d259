namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// The constructor functions xs:T($arg as xs:anyAtomicType?) as T? of the built-in atomic types that are
    /// not abstract: each is "$arg cast as T?", so a call binds to a <see cref="CastExpression"/>.
    /// </summary>
    public class ConstructorFunctionLibrary : FunctionLibrary
    {
        /// <summary>A library for the configuration; the built-in types it serves are the same in every configuration.</summary>
        public ConstructorFunctionLibrary(Configuration config)
        {
        }

        /// <summary>The target type of the constructor function of this name and arity, or null if there is none.</summary>
        private static AtomicType getTargetType(SymbolicName.F functionName, IList<string> reasons)
        {
            StructuredQName name = functionName.getComponentName();
            if (!name.hasURI(NamespaceUri.SCHEMA))
            {
                return null;
            }
            if (!(BuiltInType.getSchemaTypeByLocalName(name.getLocalPart()) is AtomicType type) || type.isAbstract())
            {
                reasons?.Add("There is no constructor function for xs:" + name.getLocalPart());
                return null;
            }
            if (functionName.getArity() != 1)
            {
                reasons?.Add("A constructor function takes exactly one argument");
                return null;
            }
            return type;
        }

        public Expression bind(SymbolicName.F functionName, Expression[] staticArgs, IDictionary<StructuredQName, int> keywords, StaticContext env, IList<string> reasons)
        {
            AtomicType type = getTargetType(functionName, reasons);
            if (type == null || (keywords != null && keywords.Count > 0))
            {
                return null;
            }
            CastExpression cast = new CastExpression(staticArgs[0], type, true);
            cast.setRetainedStaticContext(env.makeRetainedStaticContext());
            return cast;
        }

        public FunctionItem getFunctionItem(SymbolicName.F functionName, StaticContext staticContext)
        {
            AtomicType type = getTargetType(functionName, null);
            return type == null ? null : new ConstructorFunction(type, staticContext.makeRetainedStaticContext());
        }

        public bool isAvailable(SymbolicName.F functionName, type.Schema schema, int languageLevel) => getTargetType(functionName, null) != null;

        /// <summary>The library is immutable, so it is its own copy.</summary>
        public FunctionLibrary copy() => this;

        /// <summary>A constructor function as an item, e.g. the value of xs:date#1.</summary>
        private sealed class ConstructorFunction : AbstractFunction
        {
            private readonly AtomicType targetType;
            private readonly RetainedStaticContext rsc;

            public ConstructorFunction(AtomicType targetType, RetainedStaticContext rsc)
            {
                this.targetType = targetType;
                this.rsc = rsc;
            }

            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                Item arg = arguments[0].head();
                if (arg == null)
                {
                    return EmptySequence.getInstance();
                }
                CastExpression cast = new CastExpression(Literal.makeLiteral((AtomicValue)arg), targetType, true);
                cast.setRetainedStaticContext(rsc);
                return cast.evaluateItem(context);
            }

            public override FunctionItemType getFunctionItemType() =>
                new SpecificFunctionType(new[] { SequenceType.optional(BuiltInAtomicType.ANY_ATOMIC) }, SequenceType.makeSequenceType(targetType, StaticProperty.ALLOWS_ZERO_OR_ONE));

            public override StructuredQName getFunctionName() => targetType.getStructuredQName();

            public override int getArity() => 1;

            public override string getDescription() => targetType.getDisplayName() + "#1";

            public override bool isTrustedResultType() => true;
        }
    }
}
