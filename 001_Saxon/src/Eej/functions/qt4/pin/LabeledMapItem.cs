/*
 * Wraps a map together with a label map, and labels values as they are read. get and keyValuePairs
 * pass each retrieved value through adaptValue. That method replaces any existing label on every
 * item with a fresh navigation label. The label records the parent, the key, a 1-based position,
 * and lazily evaluated ancestors and path functions. Each lookup builds new labeled items.
 * makePinnedMapItem attaches the shared pin label.
 */
using System.Collections.Generic;
using Saxon.Eej.functions.qt4;
using Saxon.Eej.xsltextn.pedigree;
using Saxon.Hej.functions;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.map;
using KeyValuePair = Saxon.Hej.ma.map.KeyValuePair;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4.pin;



/// <summary>
/// A labeled map. (We only implement the labeling of this mpas. Labeling of the entries
/// is implemented by exploiting the fact that get() is a dynamic operation).
/// </summary>

public class LabeledMapItem : DelegatingMapItem, LabeledItem
{
    private readonly MapItem label;

    public LabeledMapItem(MapItem @base, MapItem label) : base(@base)
{
    this.label = label;
}

public Item getSubject()
{
    return getBaseItem();
}

public static LabeledMapItem makePinnedMapItem(MapItem @base)
{
    // All pinned maps share the one static PIN_LABEL instance.
    return new LabeledMapItem(@base, LabelTool.PIN_LABEL);
}


public override GroundedValue get(AtomicValue key)
{
    GroundedValue value = base.get(key);
    // A missing key gives null, not an empty labeled sequence.
    if (value == null) {
        return null;
    }
    return adaptValue(this, key, value);
}

public override IEnumerable<KeyValuePair> keyValuePairs()
{
    // Builds the whole list eagerly and relabels every entry's value.
    IList<KeyValuePair> labeledPairs = new List<KeyValuePair>();
    foreach (KeyValuePair kvPair in base.keyValuePairs()) {
        labeledPairs.Add(new KeyValuePair(kvPair.key, adaptValue(this, kvPair.key, kvPair.value)));
    }
    return labeledPairs;
}

/*@NotNull*/ 
    public override MapItem remove(AtomicValue key)
{
    // The result comes straight from the delegating base class, and no label is added here.
    return base.remove(key);
}

public static GroundedValue adaptValue(LabeledItem parent, AtomicValue key, GroundedValue value)

{
    IList<Item> labelled = new List<Item>();
    int position = 0;
    foreach (Item requestedValue in value.asIterable()) {
        Item originalValue = requestedValue;
        // An already-labeled item is unwrapped first, so the new label replaces the old one
        // instead of wrapping it.
        if (requestedValue is LabeledItem) {
            originalValue = ((LabeledItem)requestedValue).getSubject();
        }
        // Positions count from 1, so the second item gets 2. The ancestors and path slots start
        // empty because their functions need the labeled item, which exists only after addLabel.
        // They are filled in just below.
        ShapedMap labelMap = new ShapedMap(LabelTool.NAVIGATION_LABEL_SHAPE, new GroundedValue[]{parent, key, Int64Value.makeIntegerValue(++position), EmptySequence.INSTANCE, EmptySequence.INSTANCE});
        Item lValue = LabelTool.addLabel(originalValue, labelMap);
        labelled.Add(lValue);
        labelMap.initialPut(3, makeAncestorsFunction(lValue));
        labelMap.initialPut(4, makePathFunction(lValue));
    }
    return SequenceExtent.makeSequenceExtent(labelled);
}

private static FunctionItem makeAncestorsFunction(Item start)
{
    SimpleLazyFunction.Lambda invoke = () => {
        IList<Item> ancestry = new List<Item>();
        Item ancestor = (Item)start.getLabel().get(new StringValue("parent"));
        // Collects each parent while it carries a label, nearest parent first, and stops at an
        // unlabeled one.
        while (ancestor != null && ancestor.getLabel() != null) {
            ancestry.Add(ancestor);
            ancestor = (Item)ancestor.getLabel().get(new StringValue("parent"));
        }

        return SequenceExtent.makeSequenceExtent(ancestry);
    };
    return new SimpleLazyFunction(invoke, SequenceType.ANY_SEQUENCE).withDescription("fn:label()?ancestors");
}

private static FunctionItem makePathFunction(Item start)
{
    SimpleLazyFunction.Lambda invoke = () => {
        IList<Item> keys = new List<Item>();
        Item current = start;

        // Walks from the item toward the root, inserting each key at the front so the path reads
        // root-first. An item under key "b" of an entry under key "a" yields ("a", "b"). The walk
        // stops at a label without a key.
        do {
            MapItem label1 = current.getLabel();
            AtomicValue key = (AtomicValue)label1.get(new StringValue("key"));
            if (key == null) {
                break;
            }

            keys.Insert(0, key);
            current = (Item)label1.get(new StringValue("parent"));
        } while (current != null && current.getLabel() != null);

        return SequenceExtent.makeSequenceExtent(keys);
    };
    return new SimpleLazyFunction(invoke, SequenceType.ANY_SEQUENCE).withDescription("fn:label()?path");
}

public override MapItem getLabel( )
{
    return label;
}

public override string ToString()
{
    // Prefixes a pilcrow sign to the base map's string form.
    return "\u00b6" + getBaseItem().ToString();
}
}
