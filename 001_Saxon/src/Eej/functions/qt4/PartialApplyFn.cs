/*
 * Binds some arguments of a function item by position and returns a curried function over the
 * rest. Each binding in the map is coerced to the declared argument type and stored at its 0-based
 * slot, and the slots left unbound are listed for CurriedFunction.
 */
using Saxon.Hej.expr;
using Saxon.Eej.functions.qt4;
using Saxon.Hej.functions.hof;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Ejava.util.function;
using Saxon.Hej.expr.parser;
using Saxon.Hej.ma.map;
using Saxon.Hej.type.coercion;
using Saxon.Hej.@value;

namespace Saxon.Eej.functions.qt4;

public class PartialApplyFn : SystemFunction {

    private string dynamicFunctionCall;

    public override Sequence call(XPathContext context, Sequence[] arguments) {
        CoercionRules oldRules = CoercionRules.forVersion(context.getConfiguration(),
                getRetainedStaticContext().getPackageData().getHostLanguageVersion());
        FunctionItem input = (FunctionItem) arguments[0].head();
        FunctionItemType itemType = input.getFunctionItemType();
        MapItem arrayOfBindings = (MapItem) arguments[1].head();
        Sequence[] suppliedValues = new Sequence[input.getArity()];
        int bound = 0;
        // Keys are 1-based argument positions, and keys outside 1..arity are ignored. Values are
        // coerced with the rules for the package's host language version.
        foreach (KeyValuePair pair in arrayOfBindings.keyValuePairs()) {
            long position = ((IntegerValue) pair.key).longValue();
            if (position > 0 && position <= suppliedValues.Length) {
                int pos = (int)position - 1;
                Saxon.Hej.@value.SequenceType type = itemType.getArgumentTypes()[pos];
                Supplier<RoleDiagnostic> roleSupplier =
                () => { return new RoleDiagnostic(RoleDiagnostic.FUNCTION, "fn:apply", pos + 1); };
                Sequence converted = oldRules.coerce(
                        pair.value,
                        type,
                        Saxon.Hej.@value.SequenceType.ANY_SEQUENCE,
                        context.getConfiguration(),
                        roleSupplier,
                        Loc.NONE);
                suppliedValues[pos] = converted;
                bound++;
            }
        }
        // For arity 3 and bindings {2: x}, suppliedValues is (null, x, null), bound is 1 and slots
        // is [0, 2], the positions the curried function still takes.
        int[] slots = new int[input.getArity() - bound];
        int s = 0;
        for (int i = 0; i < suppliedValues.Length; i++) {
            if (suppliedValues[i] == null) {
                slots[s++] = i;
            }
        }

        return new CurriedFunction(input, suppliedValues, slots);
    }
}
