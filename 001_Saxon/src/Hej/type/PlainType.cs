namespace Saxon.Hej.type
{
    using System.Collections.Generic;

    /// <summary>An atomic type, or a union type whose members are all plain types: a type of atomic values only.</summary>
    public interface PlainType : ItemType
    {
        /// <summary>The atomic types that make up this type: itself for an atomic type, the flattened members for a union.</summary>
        IList<PlainType> getPlainMemberTypes();

        /// <summary>How values are coerced to this type by the rules of a language version (31, 40).</summary>
        coercion.CoercionPlan getCoercionPlan(int version) => this is AtomicType atomic
            ? (atomic.isNamespaceSensitive() ? coercion.QNameCoercionPlan.getInstance() : coercion.AtomicCoercionPlan.getInstance(version))
            : version < 40 ? coercion.UnionCoercionPlan.INSTANCE31 : coercion.UnionCoercionPlan.INSTANCE40;
    }
}
