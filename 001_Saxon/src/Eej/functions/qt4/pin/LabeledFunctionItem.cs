using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.map;
using Saxon.Hej.ma.zeno;
using Saxon.Hej.om;
using Saxon.Hej.query;
using Saxon.Hej.str;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4.pin;

/// <summary>
/// A function item that wraps another function item and attaches a label to it.
/// All function behaviour is delegated to the wrapped function item.
/// </summary>

public class LabeledFunctionItem : FunctionItem, Callable, LabeledItem
{

    /// <summary>
    /// The wrapped function item; every function-specific operation is forwarded to it, so
    /// behaviour matches the unlabeled function.
    /// </summary>
    private readonly FunctionItem f;
    /// <summary>
    /// The label map returned by getLabel; it may be null, which is how removeLabel represents an
    /// unlabeled item.
    /// </summary>
    private readonly MapItem label;

    /// <summary>
    /// Create a function item (always as a wrapper for some other object that implements the
    /// Function interface)
    /// </summary>
    /// <param name="subject">subject</param>
    /// <param name="label">label</param>
    public LabeledFunctionItem(FunctionItem subject, MapItem label)
{
    f = subject;
    this.label = label;
}

    /// <summary>
    /// Returns the unwrapped function, so relabeling replaces this label rather than stacking
    /// wrappers.
    /// </summary>
    public Item getSubject( )
{
    return f;
}

    public MapItem getLabel( )
{
    return label;
}



/**
     * Call the function.
     *
     * @param context   The Saxon dynamic evaluation context
     * @param arguments The values to be supplied as arguments to the
     *                  function. It is the caller's responsibility to check
     *                  (a) that the number of supplied arguments is correct,
     *                  and (b) that they are of the right type
     * @return the result of calling the wrapped function
     * @throws XPathException if evaluation of the function fails
     */
    public Sequence call(XPathContext context, Sequence[] arguments)

{
    // Argument count and types are not checked here; the wrapped function receives the arguments
    // unchanged.
    return f.call(context, arguments);
}

    /*@NotNull*/
    public bool isMap()
{
    // A labeled function is never reported as a map or array, even if the wrapped item would be.
    return false;
}

    /*@NotNull*/
    public bool isArray()
{
    return false;
}

/*@NotNull*/
    public FunctionItemType getFunctionItemType()
{
    // The item type comes from the wrapped function, so type tests see the same signature with or
    // without a label.
    return f.getFunctionItemType();
}

/**
     * Get the function name, as a structured QName
     *
     * @return the function name, or null if the function is anonymous
     */

    /*@Nullable*/
    public StructuredQName getFunctionName()

{
    return f.getFunctionName();
}

    /**
     * Get the arity of the function
     *
     * @return the number of arguments in the function's signature
     */

    public int getArity()
{
    return f.getArity();
}

/*@NotNull*/
    public OperandRole[] getOperandRoles()
{
    return f.getOperandRoles();
}

/**
     * Get the annotations on this function item, if any
     *
     * @return the annotations of the wrapped function item
     */
    /*@Nullable*/
    public AnnotationList getAnnotations()
{
    return f.getAnnotations();
}

    /**
     * Set up a XPathContext object for use by the function when calling it dynamically. This method
     * is called when the function is referenced using dynamic function call syntax. This method is also
     * called in the case of a higher-order function, which supplies the function as an argument to another
     * function
     *
     * @param callingContext - The XPath context of the call expression. This is used to provided
     *                       the values of global variables when they are needed
     * @param originator     identifies the caller of this function
     * @return a context object for use when calling the function.
     */
    /*@NotNull*/

    public XPathContext makeNewContext(/*@NotNull*/ XPathContext callingContext, ContextOriginator originator)

{
    return f.makeNewContext(callingContext, originator);
}

    /**
     * Test whether to functions are deep-equal
     *
     * @param other      the other function item, which may be assumed to be a function item
     *                   of the same item type as this one.
     * @param context    XPath evaluation context
     * @param comparer   used to compare atomic values
     * @param flags      options for how the comparison is performed
     * @return true if the two functions are deep-equal
     * @throws XPathException if an error occurs performing the comparison
     */
    public bool deepEquals(FunctionItem other, XPathContext context, AtomicMatcher comparer, int flags)

{
    // Comparison is delegated with this wrapper absent, so the label plays no part in deep
    // equality.
    return f.deepEquals(other, context, comparer, flags);
}

    public bool deepEqual40(FunctionItem other, XPathContext context, DeepEqual.DeepEqualOptions options)

{
    return f.deepEqual40(other, context, options);
}

public string getDescription()
{
    return f.getDescription();
}

public void export(ExpressionPresenter output)
{
    f.export(output);
}

    public bool isTrustedResultType()
{
    return f.isTrustedResultType();
}

/*@NotNull*/
    public UnicodeString getUnicodeStringValue()
{
    // The string value and atomization are those of the wrapped function, so any error it raises
    // surfaces unchanged.
    return f.getUnicodeStringValue();
}

/*@NotNull*/
    public AtomicSequence atomize()

{
    return f.atomize();
}

/// <summary>
/// From here on the item behaves as a sequence of exactly one item: itself.
/// </summary>
public virtual bool isSequenceVariadic()
{
    return false;
}



public virtual string toShortString()
{
    return ToString();
}

public virtual Genre getGenre()
{
    return Genre.FUNCTION;
}

    public virtual bool effectiveBooleanValue()

{
    // Evaluates the effective boolean value over a one-item iterator holding this function item.
    return ExpressionTool.effectiveBooleanValue(iterate());
}

    public virtual GroundedValue reduce()
{
    return this;
}

    public virtual GroundedValue materialize()

{
    // An unchecked exception raised during grounding is unwrapped so callers see the checked
    // XPathException.
    try {
        return SequenceTool.toGroundedValue(iterate());
    } catch (UncheckedXPathException e) {
        throw e.getXPathException();
    }
}

    public virtual IEnumerable<Item> asIterable()
{
    return new GroundedValueAsIterable(this);
}

public virtual bool containsNode(NodeInfo sought)
{
    return SingletonIntersectExpression.containsNode(iterate(), sought);
}

    /*@NotNull*/
    public virtual GroundedValue concatenate(params GroundedValue[] others)
{
    // Builds the result as this item followed by the items of each other value, in argument order.
    ZenoChain<Item> z = new ZenoChain<Item>();
    z = z.addAll(asIterable());
    foreach (GroundedValue other in others) {
        z = z.addAll(other.asIterable());
    }
    return new ZenoSequence(z);
}

/*@NotNull*/
    public virtual Item head()
{
    return this;
}

    public virtual string getStringValue()

{
    return getUnicodeStringValue().ToString();
}

/*@Nullable*/
    public virtual Item itemAt(int n)
{
    // Only position 0 exists; any other index, including negatives, yields null.
    return n == 0 ? head() : null;
}

/*@NotNull*/
    public virtual GroundedValue subsequence(int start, int length)
{
    // Returns this item when the zero-based range covers position 0. For example, start -1 and
    // length 2 gives this item, while start 1 gives the empty sequence.
    return start <= 0 && start + length > 0 ? this : EmptySequence.INSTANCE;
}

public virtual int getLength()
{
    return 1;
}

/*@NotNull*/
    public virtual SequenceIterator iterate( )
{
    return SingletonIterator.makeIterator(this);
}

public virtual bool isStreamed()
{
    return false;
}

/*@NotNull*/
    public virtual Sequence makeRepeatable()
{
    return this;
}
}
