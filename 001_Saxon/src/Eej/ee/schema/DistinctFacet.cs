using Saxon.Hej;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.schema;

public class DistinctFacet : Facet
{

    public DistinctFacet()
    {
    }

    public override string getName()
    {
        return "distinct";
    }

    public override UnicodeString getValue()
    {
        return StringConstants.TRUE;
    }

    /// <summary>
    /// A null value is accepted; any non-null value other than "true" is rejected.
    /// </summary>
    public void setValue(string value)
    {
        if (value != null && !value.Equals("true"))
        {
            throw new SchemaException("The only permitted value for saxon:distinct is 'true'");
        }
    }


    ///
    /// Check that the facet value is valid for a given built-in type
    ///
    /// the type to which this facet is being applied
    /// the base type (the type against which this facet is to be checked
    /// safely assumed to be a built-in type)
    /// the compiler
    /// if the facet value and the base type are mutually
    /// inconsistent
    public override void checkFacetRestriction(
        UserSimpleType type, SimpleType @base, SchemaCompiler compiler)
    {
        if (@base is null || !@base.isListType())
        {
            throw new SchemaException("The saxon:distinct facet is allowed only on list types");
        }
    }


    ///
    /// Test whether a given atomic value satisfies this facet
    ///
    /// the value to be tested
    /// true if the value satisfies the constraint
    public override bool testAtomicValue(AtomicValue value)
    {
        // Always true, because distinctness is a property of the whole list and is checked by
        // testListValue.
        return true;
        // this facet applies to the list as a whole
    }


    ///
    /// Test whether a value satisfies this constraint (<b>only used for facets applied to lists</b>)
    ///
    /// the list to be tested
    /// true if the constraint is satisfied by the value
    public override bool testListValue(AtomicSequence value)
    {
        // Check whether the values are distinct
        var distinctValues = new CustomSet<AtomicSequence>(SimpleTypeComparison.getInstance());
        foreach (AtomicValue val in value)
        {
            // add returns false for a repeated item, which fails the facet at the first duplicate;
            // an empty list passes.
            if (!distinctValues.add(val))
            {
                return false;

            }
        }
        
        return true;
    }

    public override FunctionItem getFacetAsFunctionItem()
    {
        var facet = this;
        return SchemaStructure.accessorFunction(new SimpleUnaryFunction.Lambda((Sequence arg) => arg.head().getStringValue() switch
        {
            "class" => new StringValue(getName()),
            "implementation" => new ObjectValue<DistinctFacet>(facet),
            "value" => StringValue.makeStringValue(getValue()),
            "fixed" => BooleanValue.get(isFixed()),
            _ => (Sequence)EmptySequence.INSTANCE,
        }));
    }
}
