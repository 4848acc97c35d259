using System.Linq;
using Saxon.Hej;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.schema;

///
/// Abstract class representing a numeric constraint, one of totalDigits and fractionDigits
///
public abstract class DigitsFacet : Facet
{

    private int requiredValue;

    /// 
    /// Set the value of the required number of digits
    ///
    /// the value of the facet as a string
    public abstract void setValue(string value);

    ///
    /// Get the value of the facet as a string, as written in a schema
    /// 
    /// 
    /// the string value of the facet
    public override UnicodeString getValue()
    {
        return BMPString.of(requiredValue + "");
    }

    ///
    /// Get the value of the required number of digits
    ///
    /// the minimum or maximum number of digits required
    public int getNumericValue()
    {
        return requiredValue;
    }

    ///
    /// Set the value of the required number of digits
    ///
    /// the minimum or maximum number of digits required
    public void setNumericValue(int value)
    {
        requiredValue = value;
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
    public override void checkFacetRestriction(UserSimpleType type, SimpleType @base, SchemaCompiler compiler)
    {
        if (!@base.isAtomicType())
        {
            throw new SchemaException(
                "The " + getName() + " facet is not available on the non-atomic type " + type.getDescription());
        }

        int primType = ((AtomicType)@base).getPrimitiveType();
        if (primType != StandardNames.XS_INTEGER && primType != StandardNames.XS_DECIMAL)
        {
            throw new SchemaException(
                "The " + getName() + " facet is not allowed on a type derived from the type " + @base.getDescription());
        }
    }

    ///
    /// Test whether a given schema type meets this facet restriction.
    /// NOTE: this always reports false if the value is not a numeric one, without
    /// reporting any warning to the user.
    ///
    /// the value to be tested
    /// true if the value satisfies the facet, otherwise false.
    public override bool testAtomicValue(AtomicValue value)
    {
        if (!(value is DecimalValue))
        {
            return false;
        }

        string sval = value.getStringValue();
        // The sign is stripped before counting so that it is never counted as a digit.
        if (sval[0] == '-')
        {
            sval = sval.Substring(1);
        }

        int preDigitCount;
        int postDigitCount;

        int point = sval.IndexOf('.');
        if (point < 0)
        {
            preDigitCount = sval.Length;
            // Only a single leading zero is discounted, so the test depends on the canonical
            // string form. For example "0.25" gives 0 integer digits and 2 fraction digits, 2 in
            // total.
            if (sval[0] == '0')
            {
                preDigitCount--; // leading zero doesn't count
            }

            postDigitCount = 0;
        }
        else
        {
            preDigitCount = point;
            postDigitCount = sval.Length - preDigitCount - 1;
            if (sval[0] == '0')
            {
                preDigitCount--; // leading zero doesn't count
            }
        }

        // One test method serves both subclasses: total digits compare the sum of both counts,
        // fraction digits only the count after the point.
        if (this is TotalDigitsFacet)
        {
            return preDigitCount + postDigitCount <= requiredValue;
        }
        else
        {
            return postDigitCount <= requiredValue;
        }
    }

    public override FunctionItem getFacetAsFunctionItem()
    {
        var facet = this;
        return SchemaStructure.accessorFunction(new SimpleUnaryFunction.Lambda((Sequence arg) => arg.head().getStringValue() switch
        {
            "class" => new StringValue(getName()),
            "implementation" => new ObjectValue<DigitsFacet>(facet),
            "value" => new Int64Value(requiredValue, 
                this is TotalDigitsFacet ? Hej.type.BuiltInAtomicType.POSITIVE_INTEGER :  Hej.type.BuiltInAtomicType.NON_NEGATIVE_INTEGER, false),
            "fixed" => BooleanValue.get(isFixed()),
            _ => (Sequence)EmptySequence.INSTANCE,
        }));
    }
}
