using System.Collections.Generic;
using Saxon.Eej.functions.qt4;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.functions.registry;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Functions
{
    /// <summary>
    /// Function lookup and binding through a FunctionLibraryList made of two small function sets.
    /// </summary>
    public class FunctionLibraryListTest
    {
        private class FnSet : BuiltInFunctionSet
        {
            public FnSet()
            {
                // LATE stops calls to identity from being evaluated at compile time, even when the
                // argument is a literal.
                register("identity", 1, e => e
                    .populate(() => new IdentityFn(), AnyItemType.INSTANCE, STAR, LATE)
                    .arg(0, AnyItemType.INSTANCE, STAR | TRA, null));
            }
        }

        private class SaxonSet : BuiltInFunctionSet
        {
            public SaxonSet()
            {
                // The result is optional, and CARD0 ties its cardinality to the argument's.
                register("is-NaN", 1, e => e
                    .populate(() => new IsNaN(), BuiltInAtomicType.BOOLEAN, OPT, CARD0)
                    .arg(0, BuiltInAtomicType.ANY_ATOMIC, OPT, null));
            }

            /// <summary>
            /// The namespace override puts is-NaN in the Saxon namespace, not the standard one.
            /// </summary>
            public override NamespaceUri getNamespace() => NamespaceUri.SAXON;

            public override string getConventionalPrefix() => "saxon";
        }

        /// <summary>
        /// A minimal static context with a fixed base URI, which bound functions keep (checked
        /// below), at XPath level 40.
        /// </summary>
        private class Env : StaticContext
        {
            private readonly Configuration config = new Configuration();
            public Configuration getConfiguration() => config;
            public PackageData getPackageData() => new PackageData(config);
            public string getStaticBaseURI() => "http://example.com/base/";
            public Location getContainingLocation() => null;
            public void issueWarning(string message, string errorCode, Location locator) { }
            public string getDefaultCollationName() => null;
            public NamespaceUri getDefaultElementNamespace() => NamespaceUri.NULL;
            public NamespaceUri getDefaultFunctionNamespace() => NamespaceUri.FN;
            public NamespaceResolver getNamespaceResolver() => NamespaceMap.emptyMap();
            public int getXPathVersion() => 40;
            public bool isInBackwardsCompatibleMode() => false;
        }

        [Fact]
        public void LibrariesAreSearchedByNamespaceNameAndArity()
        {
            FunctionLibraryList list = new FunctionLibraryList();
            list.addFunctionLibrary(new FnSet());
            list.addFunctionLibrary(new SaxonSet());
            Env env = new Env();

            // Lookup is by namespace, local name and arity. The prefix plays no part.
            SystemFunction f = (SystemFunction)list.getFunctionItem(
                new SymbolicName.F(new StructuredQName("", NamespaceUri.SAXON, "is-NaN"), 1), env);
            Assert.IsType<IsNaN>(f);
            // The function found takes on the static base URI of the context it was found in.
            Assert.Equal("http://example.com/base/", f.getStaticBaseUriString());
            // Wrong arity, a name known only in another namespace, and an unknown name are not found.
            Assert.Null(list.getFunctionItem(new SymbolicName.F(new StructuredQName("", NamespaceUri.SAXON, "is-NaN"), 2), env));
            Assert.Null(list.getFunctionItem(new SymbolicName.F(new StructuredQName("", NamespaceUri.FN, "is-NaN"), 1), env));
            Assert.Null(list.getFunctionItem(new SymbolicName.F(new StructuredQName("", NamespaceUri.FN, "nothing"), 0), env));

            SymbolicName.F identity = new SymbolicName.F(new StructuredQName("fn", NamespaceUri.FN, "identity"), 1);
            // With null keywords and a null reasons list, a successful bind returns a
            // SystemFunctionCall.
            Expression call = list.bind(identity, new Expression[] { new StringLiteral("a") }, null, env, null);
            Assert.IsType<IdentityFn>(((SystemFunctionCall)call).getTargetFunction());
            // The bound call carries a retained static context.
            Assert.NotNull(call.getRetainedStaticContext());

            // Keyword arguments cannot be matched to the unnamed parameters of a built-in function.
            List<string> reasons = new List<string>();
            Dictionary<StructuredQName, int> keywords = new Dictionary<StructuredQName, int> { { new StructuredQName("", NamespaceUri.NULL, "input"), 0 } };
            // A failed bind returns null and records exactly one reason in the list.
            Assert.Null(list.bind(identity, new Expression[] { new StringLiteral("a") }, keywords, env, reasons));
            Assert.Single(reasons);
        }
    
        [Fact]
        public void CallsOnLiteralsAreEvaluatedEarlyUnlessLate()
        {
            FunctionLibraryList list = new FunctionLibraryList();
            list.addFunctionLibrary(new FnSet());
            list.addFunctionLibrary(new SaxonSet());
            Env env = new Env();
            ExpressionVisitor visitor = ExpressionVisitor.make(env);
            ContextItemStaticInfo cit = env.getConfiguration().getDefaultContextItemStaticInfo();
            SymbolicName.F isNaN = new SymbolicName.F(new StructuredQName("", NamespaceUri.SAXON, "is-NaN"), 1);

            // The argument is a literal, so the call can be folded during optimization.
            Expression nan = list.bind(isNaN, new Expression[] { Literal.makeLiteral(DoubleValue.NaN) }, null, env, null);
            // CARD0: a never-empty argument gives a never-empty result.
            Assert.Equal(StaticProperty.EXACTLY_ONE, nan.getCardinality());
            Expression folded = nan.optimize(visitor, cit);
            // Folding yields the shared BooleanValue.TRUE instance inside a Literal.
            Assert.Same(BooleanValue.TRUE, ((Literal)folded).getGroundedValue());

            Expression late = list.bind(new SymbolicName.F(new StructuredQName("", NamespaceUri.FN, "identity"), 1),
                new Expression[] { new StringLiteral("a") }, null, env, null);
            // A LATE function is left as the same expression object, not folded.
            Assert.Same(late, late.optimize(visitor, cit));
            Expression maybeEmpty = list.bind(isNaN, new Expression[] { Literal.makeEmptySequence() }, null, env, null);
            // With a possibly empty argument, CARD0 makes the result cardinality zero-or-one.
            Assert.Equal(StaticProperty.ALLOWS_ZERO_OR_ONE, maybeEmpty.getCardinality());
        }
    }
}
