using Saxon.Ejava.lang;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4.pin;

/// <summary>
/// The LabelTool supports the setting or removing of label information on
/// an XPath item
/// </summary>

public class LabelTool
{
    public static readonly Twine8 PARENT_KEY = new Twine8("parent");
    public static readonly Twine8 KEY_KEY = new Twine8("key");
    public static readonly Twine8 POSITION_KEY = new Twine8("position");
    public static readonly Twine8 ANCESTORS_KEY = new Twine8("ancestors");
    public static readonly Twine8 PATH_KEY = new Twine8("path");
    public static readonly Twine8 PINNED_KEY = new Twine8("pinned");



    /// <summary>
    /// The slot order is fixed: parent, key, position, ancestors, path. adaptValue fills slots 3
    /// and 4 by index, so reordering this list breaks it.
    /// </summary>
    public static readonly Shape NAVIGATION_LABEL_SHAPE = new Shape(new UnicodeString[]{
        PARENT_KEY, KEY_KEY, POSITION_KEY, ANCESTORS_KEY, PATH_KEY
    });

    public static readonly Shape PIN_LABEL_SHAPE = new Shape(new UnicodeString[]{PINNED_KEY});

    /// <summary>
    /// A single shared instance is used for every pinned map.
    /// </summary>
    public static readonly ShapedMap PIN_LABEL = new ShapedMap(
            PIN_LABEL_SHAPE, new GroundedValue[]{BooleanValue.TRUE});

    private LabelTool()
{
}

/// <summary>
/// Add, replace, or remove a label on a map, function item, atomic value, or array item.
/// </summary>
/// <param name="item">The instance to be labeled</param>
/// <param name="label">The MapItem representing the label</param>
/// <returns>Item The instance with the new label. If the instance was
/// previously labeled, the previous label is removed.</returns>
/// <exception cref="UnsupportedOperationException">if the item is a node</exception>

public static Item addLabel(Item item, MapItem label)
{
    // Maps and arrays unwrap an existing label before rewrapping, so labels never nest. Function
    // items are wrapped as they are.
    switch (item.getGenre()) {
        case Genre.MAP:
            if (item is LabeledMapItem) {
                item = ((LabeledMapItem)item).getSubject();
            }
            return new LabeledMapItem((MapItem)item, label);
        case Genre.XNODE:
            // Nodes cannot take a label; this throws instead of returning the node.
            throw new UnsupportedOperationException();
        case Genre.FUNCTION:
            return new LabeledFunctionItem((FunctionItem)item, label);
        case Genre.ARRAY:
            if (item is LabeledArrayItem) {
                item = ((LabeledArrayItem)item).getSubject();
            }
            return new LabeledArrayItem((ArrayItem)item, label);
        case Genre.EXTERNAL:
        case Genre.ANY:
        default:
            throw new UncheckedXPathException("Not-yet-implemented labeling operation", "ZZZZ9999");
        case Genre.ATOMIC:
            // An atomic value keeps its label in metadata alongside its original type, not in a
            // wrapper object.
            return ((AtomicValue)item).withMetadata(new TypeAndLabel(((AtomicValue)item).getItemType(), label));
    }
}

/// <summary>
/// Remove any label from an item.
/// </summary>
/// <param name="item">the item, which might or might not be labelled</param>
/// <returns>the item, labelled with a null label.</returns>

public static Item removeLabel(Item item)

{
    // A null label still produces a wrapper for maps, arrays and functions; only the label itself
    // is cleared.
    return addLabel(item, null);
}
}
