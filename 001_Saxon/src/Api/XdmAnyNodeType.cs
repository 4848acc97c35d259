/*
 * Singleton item type for any node: an item matches when its underlying value is a node, and it
 * subsumes any type whose unwrapped form is a node test.
 */
using Saxon.Hej.om;
using Saxon.Hej.pattern.nodetest;
using Saxon.Hej.type.gnode;

namespace Saxon.Api;


public class XdmAnyNodeType : XdmItemType
{
   private XdmAnyNodeType() : base(AnyXNodeType.getInstance()) {}
   public static readonly XdmAnyNodeType Instance = new XdmAnyNodeType();

   public override bool Matches(XdmItem item) {
       return ((Item)item.value) is NodeInfo;
   }

   public override bool Subsumes(XdmItemType other) {
       return other.Unwrap() is NodeTest;
   }
}
