using System;

using Saxon.Ejava.util;
using Saxon.Ejava.util.function;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.functions.registry;
using Saxon.Hej.lib;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Saxon.Hej.value;
using AnyItemType = Saxon.Hej.type.AnyItemType;

namespace Saxon.Eej.ee.extfn.js;

/// <summary>
/// This class defines the implementation of the system functions that are available
/// only in SaxonJS
/// </summary>
public class IXSLFunctionSet : BuiltInFunctionSet {

    /// <summary>
    /// The singleton instance of this function library.
    /// </summary>

    private static readonly IXSLFunctionSet THE_INSTANCE = new();

    /// <summary>
    /// Get the singleton instance of this function library.
    /// </summary>
    /// <returns> the singleton instance </returns>

    public static IXSLFunctionSet getInstance() => THE_INSTANCE;

    /// <summary>
    /// Private constructor for singleton class
    /// </summary>

    private IXSLFunctionSet()=> init();

    /// <summary>
    /// Every entry is given a factory creating a new implementation object, so each call gets its
    /// own instance and per-call state such as the call location in ScheduleActionFn is not shared.
    /// Every function except source and schedule-action is a Stub that compiles but throws when evaluated.
    /// </summary>
    private void init() {
        register("page", 0,
                 e => e.populate(() => new Stub(), NodeKindType.DOCUMENT, ONE, 8704));
        // Source has a real implementation here; it is declared OPT because the
        // transformation may have no global context item.
        register("source", 0,
                 e => e.populate(() => new Source(), NodeKindType.DOCUMENT, OPT, LATE));
        register("window", 0,
                 e => e.populate(() => new Stub(), AnyItemType.getInstance(), ONE, LATE));
        register("query-params", 0,
                 e =>e.populate(() => new Stub(), MapType.ANY_MAP_TYPE, ONE, 8704));
        register("event", 0,
                 e => e.populate(() => new Stub(), AnyItemType.getInstance(), OPT, 8704));
        register("location", 0,
                 e =>e.populate(() => new Stub(), BuiltInAtomicType.STRING, ONE, 8704));
        // The single argument of style is optional, so style(()) type-checks.
        register("style", 1,
                 e => e.populate(() => new Stub(), MapType.ANY_MAP_TYPE, ONE, 8704)
                         .arg(0, AnyItemType.getInstance(), OPT, null));
        register("get", 2,
                 e => e.populate(() => new Stub(), AnyItemType.getInstance(), STAR, 8704)
                         .arg(0, AnyItemType.getInstance(), ONE, null)
                         .arg(1, BuiltInAtomicType.STRING, ONE, null));
        register("call", 3,
                 e => e.populate(() => new Stub(), AnyItemType.getInstance(), STAR, 8704)
                         .arg(0, AnyItemType.getInstance(), ONE, null)
                         .arg(1, BuiltInAtomicType.STRING, ONE, null)
                         .arg(2, ArrayItemType.ANY_ARRAY_TYPE, ONE, null));
        register("contains", 2,
                 e => e.populate(() => new Stub(), BuiltInAtomicType.BOOLEAN, ONE, 8704)
                         .arg(0, AnyItemType.getInstance(), ONE, null)
                         .arg(1, BuiltInAtomicType.STRING, ONE, null));
        register("eval", 1,
                 e => e.populate(() => new Stub(), AnyItemType.getInstance(), STAR, 8704)
                         .arg(0, BuiltInAtomicType.STRING, ONE, null));
        register("apply", 2,
                 e => e.populate(() => new Stub(), AnyItemType.getInstance(), STAR, 8704)
                         .arg(0, AnyItemType.getInstance(), ONE, null)
                         .arg(1, ArrayItemType.ANY_ARRAY_TYPE, ONE, null));
        // Both arities declare the action argument (index 2) as STAR; ScheduleActionFn rewrites
        // that argument into a literal holding the unevaluated expression.
        register("schedule-action", 3,
                 e => e.populate(() => new ScheduleActionFn(), AnyItemType.getInstance(), STAR, 8704)
                         .arg(0, BuiltInAtomicType.INTEGER, ONE, null)
                         .arg(1, BuiltInAtomicType.STRING, OPT, null)
                         .arg(2, AnyItemType.getInstance(), STAR, null));
        // The four-argument form adds an optional map as its last argument, so the positions of
        // the first three arguments match the three-argument form.
        register("schedule-action", 4,
                 e => e.populate(() => new ScheduleActionFn(), AnyItemType.getInstance(), STAR, 8704)
                         .arg(0, BuiltInAtomicType.INTEGER, ONE, null)
                         .arg(1, BuiltInAtomicType.STRING, OPT, null)
                         .arg(2, AnyItemType.getInstance(), STAR, null)
                         .arg(3, MapType.ANY_MAP_TYPE, OPT, null));
        // The DOM-update functions share the 31236 properties value rather than 8704, and all
        // return an optional item.
        register("set-attribute", 3,
                 e => e.populate(() => new Stub(), AnyItemType.getInstance(), OPT, 31236)
                         .arg(0, BuiltInAtomicType.STRING, ONE, null)
                         .arg(1, BuiltInAtomicType.STRING, ONE, null)
                         .arg(2, AnyItemType.getInstance(), ONE, null));
        register("remove-attribute", 2,
                 e => e.populate(() => new Stub(), AnyItemType.getInstance(), OPT, 31236)
                         .arg(0, BuiltInAtomicType.STRING, ONE, null)
                         .arg(1, AnyItemType.getInstance(), ONE, null));
        register("set-property", 3,
                 e =>e.populate(() => new Stub(), AnyItemType.getInstance(), OPT, 31236)
                         .arg(0, BuiltInAtomicType.STRING, ONE, null)
                         .arg(1, AnyItemType.getInstance(), OPT, null)
                         .arg(2, AnyItemType.getInstance(), ONE, null));
        // The object argument comes last, matching the argument order the instruction classes pass
        // to makeFunctionCall: name, then object.
        register("remove-property", 2,
                 e => e.populate(() => new Stub(), AnyItemType.getInstance(), OPT, 31236)
                         .arg(0, BuiltInAtomicType.STRING, ONE, null)
                         .arg(1, AnyItemType.INSTANCE, ONE, null));
        register("set-style", 3,
                 e => e.populate(() => new Stub(), AnyItemType.INSTANCE, OPT, 31236)
                         .arg(0, BuiltInAtomicType.STRING, ONE, null)
                         .arg(1, BuiltInAtomicType.STRING, OPT, null)
                         .arg(2, AnyItemType.INSTANCE, ONE, null));
    }

    /// <summary>
    /// Get the namespace of the functions in this library.
    /// </summary>
    /// <returns>the IXSL namespace</returns>

    public override NamespaceUri getNamespace() => NamespaceUri.IXSL;

    /// <summary>
    /// Get the conventional prefix for the namespace of this library.
    /// </summary>
    /// <returns>"ixsl"</returns>

    public override string getConventionalPrefix() => "ixsl";

    /// <summary>
    /// This class is a SystemFunction stub for functions that are not defined within the
    /// core function library. A true implementation exists in SaxonJS.
    /// </summary>
    /// 

    public class Stub : SystemFunction {

        /// <summary>
        /// Evaluate the function. This always fails, since the function is available only in SaxonJS.
        /// </summary>
        /// <param name="context">the dynamic evaluation context</param>
        /// <param name="args">the values of the arguments</param>
        /// <exception cref="XPathException">always</exception>
        public override Sequence call(XPathContext context, Sequence[] args)  => throw new XPathException("ixsl:" + getDetails().name.getLocalPart() + " is available only in SaxonJS");
    }

    /// <summary>
    /// Implements ixsl:source(), which returns the global context item of the transformation
    /// </summary>

    public class Source : SystemFunction {
        /// <summary>
        /// Evaluate in a general context
        /// </summary>
        /// <param name="context">the dynamic evaluation context</param>
        /// <param name="arguments">the values of the arguments, supplied as Sequences.</param>
        /// <returns>the result of the evaluation, in the form of a Sequence</returns>
        /*@Nullable*/
        public override Sequence call(XPathContext context, Sequence[] arguments) => (Sequence)context.getController().getGlobalContextItem() ?? EmptySequence.INSTANCE;
    }

    /// <summary>
    /// Implement ixsl:schedule-action().
    /// </summary>
    public class ScheduleActionFn : SystemFunction {

        /// <summary>
        /// Set in makeFunctionCall and used in call as the location for document loading errors, so
        /// call relies on makeFunctionCall having run first on this instance.
        /// </summary>
        internal Location location; // location of the call to the function (as distinct from arguments[0]).

        /// <summary>
        /// Callback to allow customization of the expression tree at the time of creation.
        /// </summary>
        /// <remarks>
        /// &lt;p>This method will be called by the function call to which this
        /// SystemFunction relates, at the time the function call is constructed.&lt;/p>
        /// </remarks>
        /// <param name="arguments">The expressions making up the arguments in the function call</param>
        /// <returns>The expression as transformed by any subclass implementation. The default
        /// implementation of this method returns the supplied function call unchanged.</returns> 
        public override Expression makeFunctionCall(params Expression[] arguments) {
            // Copying keeps the caller's array unchanged while argument 2 is replaced.
            var newArgs = Arrays.copyOf(arguments, arguments.Length);
            // Treat the ‘action’ argument specially, making it into a ‘pseudo literal’. This avoids streamability errors.
            // We've already done full static analysis, so there's no point (and we haven't done enough static typing either; we can't
            // easily wrap the action "in an enclosing document node").
            // The action subexpression will have type context item, meaning there's no Literal.makeLiteral() route,
            //  so we have to wrap it inside an ObjectValue.
            newArgs[2] = Literal.makeLiteral(new ObjectValue<Expression>(arguments[2]));
            // The wrapping literal gets its location from the action, so errors reported against
            // it point at the original action.
            ExpressionTool.copyLocationInfo(arguments[2], newArgs[2]);
            // retrieve the location of the call to the function (as distinct from args[0])
            location = arguments[0].getLocation();
            // The base class builds the call from newArgs, so the call holds the wrapped action
            // rather than the raw expression.
            return base.makeFunctionCall(newArgs);
        }

        /// <summary>
        /// Evaluate in a general context
        /// </summary>
        /// <param name="context">the dynamic evaluation context</param>
        /// <param name="arguments">the values of the arguments, supplied as Sequences.</param>
        /// <returns>the result of the evaluation, in the form of a Sequence</returns>
        /// <exception cref="XPathException">if evaluation fails</exception> 
        /*@NotNull*/
        public override Sequence call(XPathContext context, Sequence[] arguments) {
            // millis is read but not used in this edition; the action runs at once, with no delay.
            var millis = (IntegerValue)arguments[0].head();
            // An empty second argument makes head() return null; then no documents are loaded and
            // the action is run directly.
            var urisArg = (StringValue)arguments[1].head();
            var action = ((ObjectValue<Expression>)arguments[2].head()).getObject();

            if (urisArg != null) {
                // The URI list is split on whitespace, so "a.xml  b.xml" gives two tokens and two
                // documents.
                AtomicIterator uris = new Whitespace.Tokenizer(urisArg.getUnicodeStringValue());
                // Relative URIs resolve against the static base URI of the call, not against the
                // base URI of the context node.
                var baseURI = getRetainedStaticContext().getStaticBaseUriString();
                var pd = getRetainedStaticContext().getPackageData();
                var options = context.getConfiguration().getParseOptions();


                ItemMappingFunction mapper = ItemMapper.of(
                    token => DocumentFn.makeDoc(token.getStringValue(), baseURI, pd, options, context, location, false)
                );

                // Documents may be fetched on several threads; each token maps to one document
                // node.
                var docNodes = context.getConfiguration().getMultithreadedItemMappingIterator(uris, mapper);

                // This version will return a value, which the optimizer may hoist...
                try {
                    // Materializing the iterator forces every document to load before the action
                    // runs, so a load failure stops the action from starting. The result is thrown
                    // away; only the side effect of loading matters.
                    SequenceTool.toGroundedValue(docNodes);
                } catch (UncheckedXPathException e) {
                    // Failures from the mapping iterator arrive unchecked and are rethrown as the
                    // XPathException they wrap.
                    throw e.getXPathException();
                }
                // The action runs against the caller's context, lazily, when the result is read.
                return new LazySequence(action.iterate(context));
            } else {
                return new LazySequence(action.iterate(context));
            }
        }
    }
}
