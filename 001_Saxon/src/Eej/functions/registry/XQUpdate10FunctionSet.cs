/*
 * Builds the XQuery Update 1.0 function library on top of the XPath 3.1 or 4.0 standard set,
 * chosen by a version number, then adds the two-argument put function. Two shared instances serve
 * versions below 40 and 40 or above.
 */
namespace Saxon.Eej.functions.registry;

using System;
using Saxon.Hej.functions;
using Saxon.Hej.functions.registry;
using Saxon.Hej.type;
using Saxon.Ejava.util.function;
using static Saxon.Hej.functions.registry.BuiltInFunctionSet;

/// <summary>
/// Defines the standard functions available in XQuery Update 1.0. These are added
/// to the set of XQuery standard functions.
/// </summary>
public class XQUpdate10FunctionSet : BuiltInFunctionSet {

    public static XQUpdate10FunctionSet THE_INSTANCE_31 = new XQUpdate10FunctionSet(31);
    public static XQUpdate10FunctionSet THE_INSTANCE_40 = new XQUpdate10FunctionSet(40);

    public static XQUpdate10FunctionSet getInstance(int version) {
        // Any version of 40 or more, such as 41, gets the 4.0 instance, and anything lower, such
        // as 30, gets the 3.1 instance.
        return version >= 40 ? THE_INSTANCE_40 : THE_INSTANCE_31;
    }

    public XQUpdate10FunctionSet(int version) {
        init(version);
    }

    private void init(int version) {
        BuiltInFunctionSet b;
        if (version < 40) {
            b = XPath31FunctionSet.getInstance();
        } else {
            b = XPath40FunctionSet.getInstance();
        }
        importFunctionSet(b);

        // put takes exactly one node and exactly one string, and returns an optional item of any
        // type.
        register("put", 2, e => e.populate(
                () => new Put(),
                AnyItemType.getInstance(), OPT, LATE)
            .arg(0, Saxon.Hej.type.Type.XNODE_TYPE, ONE, null)
            .arg(1, BuiltInAtomicType.STRING, ONE, null));
    }

}
