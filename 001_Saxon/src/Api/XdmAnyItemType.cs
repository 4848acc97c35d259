/*
 * Singleton for item(), the most general item type: Matches and Subsumes return true without
 * looking at their argument, and ToString gives the XPath syntax.
 */
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Api
{
public class XdmAnyItemType : XdmItemType
{
   private XdmAnyItemType() : base(AnyItemType.getInstance()) { }
   public static readonly XdmAnyItemType Instance = new XdmAnyItemType();

   public override bool Matches(XdmItem item) {
       return true;
   }

   public override bool Subsumes(XdmItemType other) {
       return true;
   }

   public override string ToString() {
       return "item()";
   }
}
}
