/*
 * Singleton item type for any function: an item matches if its underlying value is a function
 * item, and it subsumes every type that unwraps to a function item type.
 */
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Api;



public class XdmAnyFunctionType : XdmItemType
{
    private XdmAnyFunctionType() : base(AnyFunctionType.INSTANCE) { }
    public static readonly XdmAnyFunctionType Instance = new XdmAnyFunctionType();

    public override bool Matches(XdmItem item) {
        return ((Item)item.value) is FunctionItem;
    }

    public override bool Subsumes(XdmItemType other) {
        return other.Unwrap() is FunctionItemType;
    }
}
