namespace Saxon.Hej.type
{
    using System.Text;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>A function type with a fixed arity, argument types and result type, as in function(xs:string) as item()*.</summary>
    public class SpecificFunctionType : FunctionItemType
    {
        /// <summary>The type of the functions that expose a schema component: called with a property name, they return its value.</summary>
        public static readonly SpecificFunctionType COMPONENT_FUNCTION_TYPE =
            new SpecificFunctionType(new SequenceType[] { SequenceType.SINGLE_STRING }, SequenceType.ANY_SEQUENCE);

        private readonly SequenceType[] argTypes;
        private readonly SequenceType resultType;
        private bool acceptReducedArity;

        public SpecificFunctionType(SequenceType[] argTypes, SequenceType resultType)
        {
            this.argTypes = argTypes;
            this.resultType = resultType;
        }

        /// <summary>The argument types followed by the result type, in one array.</summary>
        public SpecificFunctionType(SequenceType[] argAndResultTypes)
        {
            argTypes = new SequenceType[argAndResultTypes.Length - 1];
            System.Array.Copy(argAndResultTypes, argTypes, argTypes.Length);
            resultType = argAndResultTypes[argAndResultTypes.Length - 1];
        }

        /// <summary>Marks this type, when required of a supplied callback, as accepting a function of lower arity that ignores the trailing arguments.</summary>
        public SpecificFunctionType withAcceptReducedArity()
        {
            acceptReducedArity = true;
            return this;
        }

        public bool isAcceptReducedArity() => acceptReducedArity;

        public SequenceType[] getArgumentTypes() => argTypes;

        public SequenceType getResultType() => resultType;

        public Genre getGenre() => Genre.FUNCTION;

        public UType getUType() => UType.FUNCTION_ITEMS;

        public bool isAtomicType() => false;

        public bool isPlainType() => false;

        /// <summary>
        /// A function item matches if it has the same arity, each of its declared argument types accepts
        /// the corresponding argument type here, and its declared result type is within the result type here.
        /// </summary>
        public bool matches(Item item)
        {
            if (!(item is FunctionItem f) || f.getArity() != argTypes.Length)
            {
                return false;
            }
            FunctionItemType ft = f.getFunctionItemType();
            SequenceType[] fArgs = ft.getArgumentTypes();
            if (fArgs == null)
            {
                return false;
            }
            for (int i = 0; i < argTypes.Length; i++)
            {
                if (!subsumes(fArgs[i], argTypes[i]))
                {
                    return false;
                }
            }
            return subsumes(resultType, ft.getResultType());
        }

        private static bool subsumes(SequenceType super, SequenceType sub)
        {
            return Cardinality.subsumes(super.getCardinality(), sub.getCardinality()) &&
                   (sub.getCardinality() == StaticProperty.EMPTY || subsumes(super.getPrimaryType(), sub.getPrimaryType()));
        }

        private static bool subsumes(ItemType super, ItemType sub)
        {
            if (super is AnyItemType || super == sub || super.Equals(sub))
            {
                return true;
            }
            if (super is AtomicType a && sub is AtomicType b)
            {
                return Type.isSubType(b, a);
            }
            if (super is AnyFunctionType)
            {
                return sub is FunctionItemType;
            }
            if (super is SpecificFunctionType s && sub is SpecificFunctionType t && s.argTypes.Length == t.argTypes.Length)
            {
                for (int i = 0; i < s.argTypes.Length; i++)
                {
                    if (!subsumes(t.argTypes[i], s.argTypes[i]))
                    {
                        return false;
                    }
                }
                return subsumes(s.resultType, t.resultType);
            }
            return false;
        }

        /// <summary>Arrays are instances too and atomize to their members, so any atomic type may result.</summary>
        public PlainType getAtomizedItemType() => BuiltInAtomicType.ANY_ATOMIC;

        public ItemType getPrimitiveItemType() => AnyFunctionType.INSTANCE;

        /// <summary>Function types are not derived from a named type, so there is no fingerprint: -1.</summary>
        public int getPrimitiveType() => -1;

        public double getDefaultPriority() => 0.5;

        public string getBasicAlphaCode() => "F";

        public string toExportString() => ToString();

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("function(");
            for (int i = 0; i < argTypes.Length; i++)
            {
                sb.Append(i == 0 ? "" : ", ").Append(argTypes[i]);
            }
            return sb.Append(") as ").Append(resultType).ToString();
        }
    }
}
