namespace Saxon.Hej.ma.arrays
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.functions;
    using Saxon.Hej.functions.hof;
    using Saxon.Hej.functions.registry;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;
    using Saxon.Hej.z;

    /// <summary>The functions in the array: namespace (F&amp;O 3.1 section 17.3). Positions count from one; one out of range is error FOAY0001.</summary>
    public class ArrayFunctionSet : BuiltInFunctionSet
    {
        private static readonly ArrayFunctionSet INSTANCE = new ArrayFunctionSet();

        /// <summary>The set for a language version (31, 40...): the 3.1 functions, whatever the version.</summary>
        public static ArrayFunctionSet getInstance(int version) => INSTANCE;

        private ArrayFunctionSet()
        {
            init();
        }

        public override NamespaceUri getNamespace() => NamespaceUri.of(NamespaceConstant.ARRAY_FUNCTIONS);

        public override string getConventionalPrefix() => "array";

        private void init()
        {
            ItemType array = ArrayItemType.ANY_ARRAY_TYPE;
            ItemType item = AnyItemType.INSTANCE;
            ItemType integer = BuiltInAtomicType.INTEGER;
            SequenceType any = SequenceType.ANY_SEQUENCE;
            // Each entry gives the local name, the arity, the implementing class, the result type
            // and cardinality, and then the type and cardinality of each argument.
            register("size", 1, e => e.populate(() => new ArraySize(), integer, ONE, 0).arg(0, array, ONE, null));
            register("get", 2, e => e.populate(() => new ArrayGet(), item, STAR, 0).arg(0, array, ONE, null).arg(1, integer, ONE, null));
            register("put", 3, e => e.populate(() => new ArrayPut(), array, ONE, 0)
                .arg(0, array, ONE, null).arg(1, integer, ONE, null).arg(2, item, STAR, null));
            register("append", 2, e => e.populate(() => new ArrayAppend(), array, ONE, 0).arg(0, array, ONE, null).arg(1, item, STAR, null));
            // Arities 2 to 3: the third argument, the length, may be left out.
            register("subarray", 2, 3, e => e.populate(() => new ArraySubarray(), array, ONE, 0)
                .arg(0, array, ONE, null).arg(1, integer, ONE, null).arg(2, integer, ONE, null));
            register("remove", 2, e => e.populate(() => new ArrayRemove(), array, ONE, 0).arg(0, array, ONE, null).arg(1, integer, STAR, null));
            register("insert-before", 3, e => e.populate(() => new ArrayInsertBefore(), array, ONE, 0)
                .arg(0, array, ONE, null).arg(1, integer, ONE, null).arg(2, item, STAR, null));
            register("head", 1, e => e.populate(() => new ArrayHead(), item, STAR, 0).arg(0, array, ONE, null));
            register("tail", 1, e => e.populate(() => new ArrayTail(), array, ONE, 0).arg(0, array, ONE, null));
            register("reverse", 1, e => e.populate(() => new ArrayReverse(), array, ONE, 0).arg(0, array, ONE, null));
            register("join", 1, e => e.populate(() => new ArrayJoin(), array, ONE, 0).arg(0, array, STAR, null));
            register("for-each", 2, e => e.populate(() => new ArrayForEach(), array, ONE, LATE)
                .arg(0, array, ONE, null).arg(1, new SpecificFunctionType(new[] { any, any }), ONE, null));
            register("filter", 2, e => e.populate(() => new ArrayFilter(), array, ONE, LATE)
                .arg(0, array, ONE, null).arg(1, new SpecificFunctionType(new[] { any, SequenceType.SINGLE_BOOLEAN }), ONE, null));
            SpecificFunctionType fold = new SpecificFunctionType(new[] { any, any, any });
            register("fold-left", 3, e => e.populate(() => new ArrayFoldLeft(), item, STAR, LATE)
                .arg(0, array, ONE, null).arg(1, item, STAR, null).arg(2, fold, ONE, null));
            register("fold-right", 3, e => e.populate(() => new ArrayFoldRight(), item, STAR, LATE)
                .arg(0, array, ONE, null).arg(1, item, STAR, null).arg(2, fold, ONE, null));
            register("for-each-pair", 3, e => e.populate(() => new ArrayForEachPair(), array, ONE, LATE)
                .arg(0, array, ONE, null).arg(1, array, ONE, null).arg(2, fold, ONE, null));
            // Arities 1 to 3: the collation and the key function may both be left out.
            register("sort", 1, 3, e => e.populate(() => new ArraySort(), array, ONE, LATE).arg(0, array, ONE, null)
                .arg(1, BuiltInAtomicType.STRING, OPT, null).arg(2, new SpecificFunctionType(new[] { any, SequenceType.ATOMIC_SEQUENCE }), ONE, null));
            register("flatten", 1, e => e.populate(() => new ArrayFlatten(), item, STAR, 0).arg(0, item, STAR, null));
        }

        /// <summary>Base of the array functions, with the argument conversions they share.</summary>
        public abstract class ArrayFunction : SystemFunction
        {
            protected static ArrayItem array(Sequence arg) => (ArrayItem)arg.head();

            /// <summary>A position (from one) as an index from zero; FOAY0001 unless it is within 1 to the length (plus one if extra).</summary>
            protected static int index(Sequence arg, ArrayItem array, bool extra)
            {
                // Under the declared argument type this is an xs:integer, so it is read as a long:
                // a huge position fails the range check rather than wrapping.
                long pos = ((IntegerValue)arg.head()).longValue();
                int max = array.arrayLength() + (extra ? 1 : 0);
                if (pos < 1 || pos > max)
                {
                    throw new XPathException("Array index " + pos + " out of range (1 to " + max + ")", "FOAY0001");
                }
                // The cast cannot lose digits because pos has already been checked to lie within 1
                // to max. Position 3 in an array of three gives 2; with extra, position 4 is also
                // allowed and gives 3, the slot just past the end.
                return (int)pos - 1;
            }

            /// <summary>
            /// A fresh list, so callers may reorder or edit it without touching the array.
            /// </summary>
            protected static List<GroundedValue> list(ArrayItem array) => new List<GroundedValue>(array.members());

            /// <summary>Calls a callback with the given arguments and grounds the result.</summary>
            protected static GroundedValue apply(FunctionItem f, XPathContext context, params Sequence[] args) => dynamicCall(f, context, args).materialize();
        }

        public class ArraySize : ArrayFunction
        {
            public override Sequence call(XPathContext context, Sequence[] arguments) => Int64Value.makeIntegerValue(array(arguments[0]).arrayLength());
        }

        public class ArrayGet : ArrayFunction
        {
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                ArrayItem a = array(arguments[0]);
                return a.get(index(arguments[1], a, false));
            }
        }

        public class ArrayPut : ArrayFunction
        {
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                ArrayItem a = array(arguments[0]);
                return a.put(index(arguments[1], a, false), arguments[2].materialize());
            }
        }

        public class ArrayAppend : ArrayFunction
        {
            public override Sequence call(XPathContext context, Sequence[] arguments) => array(arguments[0]).append(arguments[1].materialize());
        }

        /// <summary>array:subarray($array, $start, $length?): FOAY0002 for a negative length, FOAY0001 if the range leaves the array.</summary>
        public class ArraySubarray : ArrayFunction
        {
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                ArrayItem a = array(arguments[0]);
                // extra allows start to be one past the end, so that an empty range at the end of
                // the array is valid: a start position of 6 in an array of five gives start 5, and
                // the default length is then 0.
                int start = index(arguments[1], a, true);
                // When the length is absent it runs to the end: a start position of 2 in an array
                // of five gives start 1 and length 4.
                long length = arguments.Length > 2 ? ((IntegerValue)arguments[2].head()).longValue() : a.arrayLength() - start;
                if (length < 0)
                {
                    throw new XPathException("Negative length " + length + " in array:subarray", "FOAY0002");
                }
                // The sum is computed as a long because length is a long, so a very large length
                // cannot overflow into a passing value.
                if (start + length > a.arrayLength())
                {
                    throw new XPathException("array:subarray: start + length exceeds the array size " + a.arrayLength(), "FOAY0001");
                }
                return a.subArray(start, start + (int)length);
            }
        }

        public class ArrayRemove : ArrayFunction
        {
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                ArrayItem a = array(arguments[0]);
                // Repeated positions collapse to one entry in the set, and the order in which
                // positions are given does not matter.
                IntHashSet positions = new IntHashSet();
                SequenceIterator iter = arguments[1].iterate();
                // Every position is checked, and any one outside 1 to the length raises FOAY0001.
                // An empty sequence removes nothing and returns an unchanged copy.
                for (Item p; (p = iter.next()) != null;)
                {
                    positions.add(index(p, a, false));
                }
                return a.removeSeveral(positions);
            }
        }

        public class ArrayInsertBefore : ArrayFunction
        {
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                ArrayItem a = array(arguments[0]);
                // extra allows the length plus one, which inserts at the end.
                return a.insert(index(arguments[1], a, true), arguments[2].materialize());
            }
        }

        /// <summary>array:head($array): the first member; FOAY0001 if the array is empty.</summary>
        public class ArrayHead : ArrayFunction
        {
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                ArrayItem a = array(arguments[0]);
                // An empty array has max 0, so position 1 fails the check with FOAY0001.
                return a.get(index(Int64Value.PLUS_ONE, a, false));
            }
        }

        /// <summary>array:tail($array): all members but the first; FOAY0001 if the array is empty.</summary>
        public class ArrayTail : ArrayFunction
        {
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                ArrayItem a = array(arguments[0]);
                return a.remove(index(Int64Value.PLUS_ONE, a, false));
            }
        }

        public class ArrayReverse : ArrayFunction
        {
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                // The list is a copy, so reversing it leaves the source array unchanged.
                List<GroundedValue> members = list(array(arguments[0]));
                members.Reverse();
                return new SimpleArrayItem(members);
            }
        }

        public class ArrayJoin : ArrayFunction
        {
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                // An empty input sequence gives an empty array; members keep the order of the
                // arrays, then their order within each array.
                List<GroundedValue> members = new List<GroundedValue>();
                SequenceIterator iter = arguments[0].iterate();
                for (Item a; (a = iter.next()) != null;)
                {
                    members.AddRange(((ArrayItem)a).members());
                }
                return new SimpleArrayItem(members);
            }
        }

        public class ArrayForEach : ArrayFunction
        {
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                FunctionItem f = (FunctionItem)arguments[1].head();
                // Each result is grounded by apply, so every member of the new array is a grounded
                // value; members keep their order.
                return new SimpleArrayItem(list(array(arguments[0])).ConvertAll(m => apply(f, context, m)));
            }
        }

        public class ArrayFilter : ArrayFunction
        {
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                FunctionItem f = (FunctionItem)arguments[1].head();
                // Keeps, in order, the members for which the callback returns true.
                return new SimpleArrayItem(list(array(arguments[0])).FindAll(m => FilterFn.test(f, context, new Sequence[] { m })));
            }
        }

        public class ArrayFoldLeft : ArrayFunction
        {
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                FunctionItem f = (FunctionItem)arguments[2].head();
                // With an empty array the grounded initial value is returned unchanged.
                GroundedValue data = arguments[1].materialize();
                foreach (GroundedValue m in array(arguments[0]).members())
                {
                    // Accumulator first, member second, from the first member to the last.
                    data = apply(f, context, data, m);
                }
                return data;
            }
        }

        public class ArrayFoldRight : ArrayFunction
        {
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                FunctionItem f = (FunctionItem)arguments[2].head();
                GroundedValue data = arguments[1].materialize();
                List<GroundedValue> members = list(array(arguments[0]));
                // Member first, accumulator second, starting at the last member: for [1, 2, 3]
                // with start 0 this is f(1, f(2, f(3, 0))).
                for (int i = members.Count - 1; i >= 0; i--)
                {
                    data = apply(f, context, members[i], data);
                }
                return data;
            }
        }

        public class ArrayForEachPair : ArrayFunction
        {
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                FunctionItem f = (FunctionItem)arguments[2].head();
                List<GroundedValue> a1 = list(array(arguments[0])), a2 = list(array(arguments[1])), result = new List<GroundedValue>();
                // Stops at the shorter array: lengths 3 and 5 give three members, and surplus
                // members are never passed to the callback.
                for (int i = 0; i < a1.Count && i < a2.Count; i++)
                {
                    result.Add(apply(f, context, a1[i], a2[i]));
                }
                return new SimpleArrayItem(result);
            }
        }

        /// <summary>array:sort($array, $collation?, $key?): the members in the order fn:sort gives their keys.</summary>
        public class ArraySort : Sort
        {
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                // The key is the third argument and the collation the second; either may be
                // absent.
                FunctionItem key = arguments.Length > 2 ? (FunctionItem)arguments[2].head() : null;
                List<GroundedValue> members = new List<GroundedValue>(((ArrayItem)arguments[0].head()).members());
                return new SimpleArrayItem(sort(members, key, collatorArgument(arguments, 1, context), context));
            }
        }

        /// <summary>array:flatten($input): the items of $input with every array replaced, recursively, by its members.</summary>
        public class ArrayFlatten : ArrayFunction
        {
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                List<Item> result = new List<Item>();
                // Arrays at any depth are expanded, and an empty array contributes nothing: (1,
                // [2, [3, 4]], []) gives (1, 2, 3, 4).
                flatten(arguments[0].materialize(), result);
                return SequenceExtent.makeSequenceExtent(result);
            }

            private static void flatten(GroundedValue input, List<Item> result)
            {
                foreach (Item item in input.asIterable())
                {
                    if (item is ArrayItem a)
                    {
                        foreach (GroundedValue m in a.members())
                        {
                            flatten(m, result);
                        }
                    }
                    else
                    {
                        result.Add(item);
                    }
                }
            }
        }
    }
}
