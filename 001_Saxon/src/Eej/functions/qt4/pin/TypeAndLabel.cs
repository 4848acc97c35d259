/*
 * Immutable metadata pairing an atomic value's type with its label map; LabelTool attaches it when
 * labeling an atomic value.
 */
using Saxon.Hej.ma.map;
using Saxon.Hej.type;

namespace Saxon.Eej.functions.qt4.pin;

public class TypeAndLabel : AtomicMetadata
{
    private readonly AtomicType type;
    private readonly MapItem label;

    public TypeAndLabel(AtomicType type, MapItem label)
{
    this.type = type;
    this.label = label;
}

public AtomicType getType()
{
    return type;
}

public MapItem getLabel()
{
    return label;
}
}
