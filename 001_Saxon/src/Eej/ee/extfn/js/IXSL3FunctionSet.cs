/*
 * Builds one shared table of IXSL-namespace function signatures by importing the functions of
 * IXSLFunctionSet and then registering more name-and-arity entries. Each register call gives a
 * local name and an arity, plus a lambda that fills in an entry: a factory yielding a new
 * IXSLFunctionSet.Stub, the result item type and cardinality, a numeric value, and then the type
 * and cardinality of each argument by position. The instance is created once, when the class is
 * initialized, and its private constructor runs init, so the table is complete before getInstance
 * can return it. Two overrides bind the set to the IXSL namespace and the "ixsl" prefix.
 */
using Saxon.Ejava.util.function;
using Saxon.Hej.functions;
using Saxon.Hej.functions.registry;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.extfn.js;

public class IXSL3FunctionSet : BuiltInFunctionSet
{
    /// <summary>
    /// Built eagerly, and construction runs init, so all registrations happen exactly once, during
    /// static initialization.
    /// </summary>
    private static readonly IXSL3FunctionSet THE_INSTANCE = new IXSL3FunctionSet();

    /**
     * Get the singular instance of this class
     *
     * @return the singleton instance
     */
    public static IXSL3FunctionSet getInstance()
    {
        return THE_INSTANCE;
    }

    /// <summary>
    /// The constructor is private so that THE_INSTANCE is the only instance; registration happens
    /// here rather than on first lookup.
    /// </summary>
    private IXSL3FunctionSet()
    {
        init();
    }

    private void init()
    {
        // IXSLFunctionSet's functions are imported first, so the registrations below add to that
        // set within one namespace table.
        importFunctionSet(IXSLFunctionSet.getInstance());
        // A name can be registered more than once with different arities, as XPath functions are
        // identified by name plus arity. Here abort-controller exists with no arguments and with
        // one optional integer.
        register("abort-controller", 0, (e) => e.populate(() => new IXSLFunctionSet.Stub(), AnyItemType.getInstance(), ONE, 8704));
        // Argument positions start at 0. OPT lets the argument be an empty sequence, while ONE
        // requires exactly one item.
        register("abort-controller", 1, (e) => e.populate(() => new IXSLFunctionSet.Stub(), AnyItemType.getInstance(), ONE, 8704)
            .arg(0, BuiltInAtomicType.INTEGER, OPT, null));
        register("all", 1, (e) => e.populate(() => new IXSLFunctionSet.Stub(), AnyItemType.getInstance(), ONE, 8704)
            .arg(0, ArrayItemType.ANY_ARRAY_TYPE, ONE, null));
        register("all-settled", 1, (e) => e.populate(() => new IXSLFunctionSet.Stub(), AnyItemType.getInstance(), ONE, 8704)
            .arg(0, ArrayItemType.ANY_ARRAY_TYPE, ONE, null));
        register("any", 1, (e) => e.populate(() => new IXSLFunctionSet.Stub(), AnyItemType.getInstance(), ONE, 8704)
            .arg(0, ArrayItemType.ANY_ARRAY_TYPE, ONE, null));
        // Unlike most entries, apply declares STAR as its result cardinality, so it may return any
        // number of items; call, eval and get below do the same.
        register("apply", 3, (e) => e.populate(() => new IXSLFunctionSet.Stub(), AnyItemType.getInstance(), STAR, 8704)
            .arg(0, AnyItemType.getInstance(), ONE, null)
            .arg(1, ArrayItemType.ANY_ARRAY_TYPE, ONE, null)
            .arg(2, MapType.ANY_MAP_TYPE, OPT, null));
        // call takes four arguments in order: any single item, a single string, an array, and an
        // optional map.
        register("call", 4, (e) => e.populate(() => new IXSLFunctionSet.Stub(), AnyItemType.getInstance(), STAR, 8704)
            .arg(0, AnyItemType.getInstance(), ONE, null)
            .arg(1, BuiltInAtomicType.STRING, ONE, null)
            .arg(2, ArrayItemType.ANY_ARRAY_TYPE, ONE, null)
            .arg(3, MapType.ANY_MAP_TYPE, OPT, null));
        register("catch", 2, (e) => e.populate(() => new IXSLFunctionSet.Stub(), AnyItemType.getInstance(), ONE, 8704)
            .arg(0, AnyItemType.getInstance(), ONE, null)
            .arg(1, AnyFunctionType.INSTANCE, ONE, null));
        register("doc", 1, (e) => e.populate(() => new IXSLFunctionSet.Stub(), AnyItemType.getInstance(), ONE, 8704)
            .arg(0, BuiltInAtomicType.STRING, OPT, null));
        register("doc", 2, (e) => e.populate(() => new IXSLFunctionSet.Stub(), AnyItemType.getInstance(), ONE, 8704)
            .arg(0, BuiltInAtomicType.STRING, OPT, null)
            .arg(1, AnyItemType.getInstance(), OPT, null));
        // doc-fetched, like unparsed-text-fetched, declares a single boolean result rather than an
        // arbitrary item.
        register("doc-fetched", 1, (e) => e.populate(() => new IXSLFunctionSet.Stub(), BuiltInAtomicType.BOOLEAN, ONE, 8704)
            .arg(0, BuiltInAtomicType.STRING, OPT, null));
        register("eval", 2, (e) => e.populate(() => new IXSLFunctionSet.Stub(), AnyItemType.getInstance(), STAR, 8704)
            .arg(0, BuiltInAtomicType.STRING, ONE, null)
            .arg(1, MapType.ANY_MAP_TYPE, OPT, null));
        register("finally", 2, (e) => e.populate(() => new IXSLFunctionSet.Stub(), AnyItemType.getInstance(), ONE, 8704)
            .arg(0, AnyItemType.getInstance(), ONE, null)
            .arg(1, AnyFunctionType.INSTANCE, ONE, null));
        register("get", 3, (e) => e.populate(() => new IXSLFunctionSet.Stub(), AnyItemType.getInstance(), STAR, 8704)
            .arg(0, AnyItemType.getInstance(), ONE, null)
            .arg(1, BuiltInAtomicType.STRING, ONE, null)
            .arg(2, MapType.ANY_MAP_TYPE, OPT, null));
        register("http-request", 1, (e) => e.populate(() => new IXSLFunctionSet.Stub(), AnyItemType.getInstance(), ONE, 8704)
            .arg(0, MapType.ANY_MAP_TYPE, ONE, null));
        register("http-request", 2, (e) => e.populate(() => new IXSLFunctionSet.Stub(), AnyItemType.getInstance(), ONE, 8704)
            .arg(0, MapType.ANY_MAP_TYPE, ONE, null)
            .arg(1, AnyItemType.getInstance(), OPT, null));
        register("json-doc", 1, (e) => e.populate(() => new IXSLFunctionSet.Stub(), AnyItemType.getInstance(), ONE, 8704)
            .arg(0, BuiltInAtomicType.STRING, OPT, null));
        register("json-doc", 2, (e) => e.populate(() => new IXSLFunctionSet.Stub(), AnyItemType.getInstance(), ONE, 8704)
            .arg(0, BuiltInAtomicType.STRING, OPT, null)
            .arg(1, MapType.ANY_MAP_TYPE, OPT, null));
        // The three arities of json-doc share the same first two argument types; arity 3 adds an
        // optional third argument of any item type.
        register("json-doc", 3, (e) => e.populate(() => new IXSLFunctionSet.Stub(), AnyItemType.INSTANCE, ONE, 8704)
            .arg(0, BuiltInAtomicType.STRING, OPT, null)
            .arg(1, MapType.ANY_MAP_TYPE, OPT, null)
            .arg(2, AnyItemType.INSTANCE, OPT, null));
        register("json-parse", 1, (e) => e.populate(() => new IXSLFunctionSet.Stub(), AnyItemType.INSTANCE, ONE, 8704)
            .arg(0, BuiltInAtomicType.STRING, ONE, null));
        register("json-parse", 2, (e) => e.populate(() => new IXSLFunctionSet.Stub(), AnyItemType.INSTANCE, ONE, 8704)
            .arg(0, BuiltInAtomicType.STRING, ONE, null)
            .arg(1, MapType.ANY_MAP_TYPE, OPT, null));
        register("new", 2, (e) => e.populate(() => new IXSLFunctionSet.Stub(), AnyItemType.INSTANCE, ONE, 8704)
            .arg(0, BuiltInAtomicType.STRING, ONE, null)
            .arg(1, AnyFunctionType.INSTANCE, ONE, null));
        register("new", 3, (e) => e.populate(() => new IXSLFunctionSet.Stub(), AnyItemType.INSTANCE, ONE, 8704)
            .arg(0, BuiltInAtomicType.STRING, ONE, null)
            .arg(1, AnyFunctionType.INSTANCE, ONE, null)
            .arg(2, MapType.ANY_MAP_TYPE, OPT, null));
        register("race", 1, (e) => e.populate(() => new IXSLFunctionSet.Stub(), AnyItemType.INSTANCE, ONE, 8704)
            .arg(0, AnyFunctionType.INSTANCE, ONE, null));
        register("resolve", 1, (e) => e.populate(() => new IXSLFunctionSet.Stub(), AnyItemType.INSTANCE, ONE, 8704)
            .arg(0, AnyItemType.INSTANCE, STAR, null));
        // set-property is the only entry here whose result is optional and whose populate call
        // passes 31236 rather than 8704. Its four arguments are a string, an optional item, a
        // required item and a boolean.
        register("set-property", 4, (e) => e.populate(() => new IXSLFunctionSet.Stub(), AnyItemType.INSTANCE, OPT, 31236)
            .arg(0, BuiltInAtomicType.STRING, ONE, null)
            .arg(1, AnyItemType.INSTANCE, OPT, null)
            .arg(2, AnyItemType.INSTANCE, ONE, null)
            .arg(3, BuiltInAtomicType.BOOLEAN, ONE, null));
        // sleep requires exactly one integer; unlike the one-argument abort-controller, its
        // argument is not optional.
        register("sleep", 1, (e) => e.populate(() => new IXSLFunctionSet.Stub(), AnyItemType.INSTANCE, ONE, 8704)
            .arg(0, BuiltInAtomicType.INTEGER, ONE, null));
        register("then", 2, (e) => e.populate(() => new IXSLFunctionSet.Stub(), AnyItemType.INSTANCE, ONE, 8704)
            .arg(0, AnyItemType.INSTANCE, ONE, null)
            .arg(1, AnyFunctionType.INSTANCE, ONE, null));
        // unparsed-text is registered with one, two and three arguments. Every argument is OPT, so
        // a caller can pass an empty sequence in its place.
        register("unparsed-text", 1, (e) => e.populate(() => new IXSLFunctionSet.Stub(), AnyItemType.INSTANCE, ONE, 8704)
            .arg(0, BuiltInAtomicType.STRING, OPT, null));
        register("unparsed-text", 2, (e) => e.populate(() => new IXSLFunctionSet.Stub(), AnyItemType.INSTANCE, ONE, 8704)
            .arg(0, BuiltInAtomicType.STRING, OPT, null)
            .arg(1, BuiltInAtomicType.STRING, OPT, null));
        register("unparsed-text", 3, (e) => e.populate(() => new IXSLFunctionSet.Stub(), AnyItemType.INSTANCE, ONE, 8704)
            .arg(0, BuiltInAtomicType.STRING, OPT, null)
            .arg(1, BuiltInAtomicType.STRING, OPT, null)
            .arg(2, AnyItemType.INSTANCE, OPT, null));
        register("unparsed-text-fetched", 1, (e) => e.populate(() => new IXSLFunctionSet.Stub(), BuiltInAtomicType.BOOLEAN, ONE, 8704)
            .arg(0, BuiltInAtomicType.STRING, OPT, null));
    }

    /// <summary>
    /// Ties this set to the IXSL namespace, so its functions are identified by this URI together
    /// with local name and arity.
    /// </summary>
    public override NamespaceUri getNamespace()
    {
        return NamespaceUri.IXSL;
    }

    /// <summary>
    /// This prefix is only the conventional one; it does not stop a stylesheet from binding another
    /// prefix to the IXSL namespace.
    /// </summary>
    public override string getConventionalPrefix()
    {
        return "ixsl";
    }
}
