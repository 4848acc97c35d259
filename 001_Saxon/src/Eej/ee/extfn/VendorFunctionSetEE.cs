/*
 * Builds the singleton function library for the saxon namespace in this edition. The private
 * constructor first imports every function of the PE library and then registers the schema,
 * stream, validate, type, compile-XPath, marshal-type and parse-sequence-type functions. Each
 * register call gives a local name and an arity, together with a lambda that supplies the
 * implementing class, the result type and cardinality, and the type and cardinality of each
 * argument. Lookups through this set resolve in NamespaceUri.SAXON under the conventional prefix
 * "saxon".
 */
using System;
using Saxon.Eej.functions.extfn;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.functions.registry;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.tree.linked;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using static Saxon.Hej.functions.registry.BuiltInFunctionSet;

namespace Saxon.Eej.ee.extfn
{
    /**
     * A library of vendor extension functions available in Enterprise Edition.
     */
    public class VendorFunctionSetEE : BuiltInFunctionSet
    {

        /**
         * Get the singular instance of this function library.
         *
         * @return the singular instance of this Function Library
         */
        public static VendorFunctionSetEE getInstance()
        {
            return INSTANCE;
        }

        private VendorFunctionSetEE()
        {
            // Runs once, when the static INSTANCE is initialized.
            init();
        }

        private void init()
        {
            // Imported first, so the registrations that follow add to the PE functions.
            importFunctionSet(VendorFunctionSetPE.getInstance());

            // Both arities of schema map to SchemaFn; the two-argument form takes a string and a
            // QName.
            register("schema", 0, (e) => e.populate(() => new SchemaFn(), AnyFunctionType.getInstance(), OPT, 0));

            register("schema", 2, (e) => e.populate(() => new SchemaFn(), AnyFunctionType.getInstance(), OPT, 0)
            .arg(0, BuiltInAtomicType.STRING, ONE, null)
            .arg(1, BuiltInAtomicType.QNAME, ONE, null));

            register("stream", 1, (e) => e.populate(() => new StreamFn(), AnyItemType.getInstance(), STAR, 0)
            .arg(0, AnyItemType.getInstance(), STAR, EMPTY));

            // Arities 1, 2 and 3 all create ValidateFn, which tells them apart by
            // arguments.Length. The second and third arguments must each be exactly one map.
            register("validate", 1, (e) => e.populate(() => new ValidateFn(), MapType.ANY_MAP_TYPE, OPT, 0)
            .arg(0, AnyXNodeType.getInstance(), OPT, null));

            register("validate", 2, (e) => e.populate(() => new ValidateFn(), MapType.ANY_MAP_TYPE, OPT, 0)
            .arg(0, AnyXNodeType.getInstance(), OPT, EMPTY)
            .arg(1, MapType.ANY_MAP_TYPE, ONE, null));

            register("validate", 3, (e) => e.populate(() => new ValidateFn(), MapType.ANY_MAP_TYPE, OPT, 0)
            .arg(0, AnyXNodeType.getInstance(), OPT, EMPTY)
            .arg(1, MapType.ANY_MAP_TYPE, ONE, null)
            .arg(2, MapType.ANY_MAP_TYPE, ONE, null));

            // Takes an optional item and returns an optional value of the component function type.
            register("type", 1, (e) => e.populate(() => new SchemaTypeFn(), SpecificFunctionType.COMPONENT_FUNCTION_TYPE, OPT, 0)
            .arg(0, AnyItemType.getInstance(), OPT, null));

            // Registered with the LATE property, with a required string and two optional items.
            register("compile-XPath", 3, (e) => e.populate(() => new CompileXPath(), AnyItemType.getInstance(), ONE, LATE)
            .arg(0, BuiltInAtomicType.STRING, ONE, EMPTY)
            .arg(1, AnyItemType.getInstance(), OPT, null)
            .arg(2, AnyItemType.getInstance(), OPT, null));

            register("marshal-type", 1, (e) => e.populate(() => new CompileXPath(), MapType.ANY_MAP_TYPE, ONE, LATE)
            .arg(0, BuiltInAtomicType.STRING, ONE, EMPTY));

            register("parse-sequence-type", 3, (e) => e.populate(() => new CompileXPath(), MapType.ANY_MAP_TYPE, ONE, LATE)
            .arg(0, BuiltInAtomicType.STRING, ONE, EMPTY)
            .arg(1, NodeKindType.ELEMENT, ONE, EMPTY)
            .arg(2, BuiltInAtomicType.STRING, OPT, null));

        }

        public override NamespaceUri getNamespace()
        {
            return NamespaceUri.SAXON;
        }

        public override String getConventionalPrefix()
        {
            return "saxon";
        }

        /// <summary>
        /// Created during type initialization and returned by getInstance, so every caller shares
        /// the one populated set.
        /// </summary>
        private static readonly VendorFunctionSetEE INSTANCE = new VendorFunctionSetEE();
    }
}
