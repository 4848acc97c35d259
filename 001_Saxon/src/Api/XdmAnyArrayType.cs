/*
 * Singleton item type matching any array: Matches checks the genre of the wrapped item, while
 * Subsumes accepts any type whose unwrapped form is an array type.
 */
using Saxon.Hej.ma.arrays;
using Saxon.Hej.om;
using Saxon.Hej.sxpath;

namespace Saxon.Api;



public class XdmAnyArrayType : XdmItemType
{
   private XdmAnyArrayType() : base(ArrayItemType.ANY_ARRAY_TYPE) {}
   public static readonly XdmAnyArrayType Instance = new XdmAnyArrayType();
   public override bool Matches(XdmItem item) {
       return ((Item)item.value).getGenre() == Genre.ARRAY;
   }

   public override bool Subsumes(XdmItemType other) {
       return other.Unwrap() is ArrayItemType;
   }
}
