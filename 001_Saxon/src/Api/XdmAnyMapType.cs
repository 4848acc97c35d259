/*
 * Singleton item type matching any map: Matches tests the genre of the underlying item, and
 * Subsumes accepts any type whose unwrapped form is a map type.
 */
using Saxon.Hej.ma.map;
using Saxon.Hej.om;

namespace Saxon.Api;



public class XdmAnyMapType : XdmItemType
{
   private XdmAnyMapType() : base(MapType.ANY_MAP_TYPE) {}
   public static readonly XdmAnyMapType Instance = new XdmAnyMapType();

   public override bool Matches(XdmItem item) {
       return ((Item)item.value).getGenre() == Genre.MAP;
   }

   public override bool Subsumes(XdmItemType other) {
       return other.Unwrap() is MapType;
   }
}
