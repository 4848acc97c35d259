using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.elab;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.query;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.trans;


/**
* An xsl:array instruction in the stylesheet tree.
* Created to handle the XSLT 4.0 extensions xsl:item and xsl:array
*/
public class ArrayInstr : Instruction
{

    private readonly Operand forEachOp;
    private readonly Operand selectOp;

    public ArrayInstr(Expression forEach, Expression select)
    {
        // The for-each expression controls the focus and select is evaluated once for each item it
        // yields, as in xsl:for-each. These operand roles tell the optimizer that select takes its
        // context item from for-each, not from the instruction's own context.
        forEachOp = new Operand(this, forEach, OperandRole.FOCUS_CONTROLLING_SELECT);
        selectOp = new Operand(this, select, OperandRole.FOCUS_CONTROLLED_ACTION);
    }

    public static readonly StringValue valueField = new StringValue("value");

    /**
     * Get the expression that computes each array member
     *
     * @return the select expression
     */
    public Expression getSelectExp() {
        return selectOp.getChildExpression();
    }

    public void setSelectExp(Expression nameExp) {
        selectOp.setChildExpression(nameExp);
    }


    public Expression getForEachExp() {
        return forEachOp.getChildExpression();
    }

    public override IEnumerable<Operand> operands()
    {
        return operandList(forEachOp, selectOp);
    }

    /**
     * Get the instruction name, for use in diagnostics
     * @return the name code of xsl:array
     */

    public override int getInstructionNameCode() {
        return 134;
    }

    /**
     * Determine the data type of the items returned by this expression
     * @return the type of the result of the xsl:array instruction
     */

    public override ItemType getItemType() {
        return ArrayItemType.ANY_ARRAY_TYPE;
    }

    /**
     * Compute the cardinality of the result of this expression
     *
     * @return the cardinality of the result of the instruction (it is always exactly one)
     */

    public override int getCardinality() {
        return StaticProperty.ALLOWS_ONE;
    }

    /**
     * Copy this expression. This makes a deep copy.
     *
     * @param rebindings variables that need to be re-bound
     * @return the copy of the original expression
     */

    public override Expression copy(RebindingMap rebindings)
    {
        ArrayInstr a = new ArrayInstr(getForEachExp().copy(rebindings), getSelectExp().copy(rebindings));
        ExpressionTool.copyLocationInfo(this, a);
        return a;
    }

    /**
     * Determine the intrinsic dependencies of an expression, that is, those which are not derived
     * from the dependencies of its subexpressions. For example, position() has an intrinsic dependency
     * on the context position, while (position()+1) does not. The default implementation
     * of this method assumes that an expression has no intrinsic dependencies. This can be overridden by
     * an expression class that calls computeDependencies on its subexpressions, so that the only new
     * dependencies identified are intrinsic ones. Alternatively, if there is no easy way of computing
     * the intrinsic dependencies, the method can simply return the value {@link StaticProperty#DEPENDS_ON_RUNTIME_ENVIRONMENT}.
     *
     * @return a set of bit-significant flags identifying the "intrinsic"
     *         dependencies. The flags are documented in class
     *         {@link StaticProperty}
     */
    public override int getDependencies() {
        return getSelectExp().getDependencies() | base.getDependencies();
    }

    /**
     * Print expression (used when tracing)
     *
     * @param out The expression presenter used to display the structure
     */
    public override void export(ExpressionPresenter @out)
    {
        @out.startElement("arrayInstr", this);
        @out.setChildRole("forEach");
        getForEachExp().export(@out);
        @out.setChildRole("select");
        getSelectExp().export(@out);
        @out.endElement();
    }

    /**
     * Get an Elaborator capable of pre-evaluating this expression if all inputs are available.
     *
     * @return an elaborator for this instruction
     */
    public override Elaborator getElaborator()
    {
        return new ArrayInstrElaborator();
    }


    /// <summary>
    /// The elaborator builds one closure when the expression is elaborated. All per-evaluation work
    /// happens inside the returned lambda.
    /// </summary>
    private class ArrayInstrElaborator : ItemElaborator
    {

        public override ItemEvaluator elaborateForItem()
        {
            ArrayInstr instr = (ArrayInstr)getExpression();
            PullEvaluator forEach = instr.getForEachExp().makeElaborator().elaborateForPull();
            // XSLArray builds this form when there is no for-each attribute: select is the context
            // item itself. Each item from the for-each sequence then becomes one member directly,
            // with no focus tracking and no per-item evaluation.
            if (instr.getSelectExp() is ContextItemExpression)
            {
                // OPTIMIZED FOR xsl:item expression; avoid the creation of a MappingFunction and do the minimum necessary
                return context =>
                {
                    // Members are kept in input order. An empty input sequence gives an empty
                    // array, not an error.
                    IList<GroundedValue> members = new List<GroundedValue>(8);
                    SequenceIterator iter = forEach.Invoke(context);
                    Item item;
                    while ((item = iter.next()) != null)
                    {
                        // A parcel made by xsl:array-member supplies its wrapped value as one
                        // member, so that member may be a sequence of any length. Calling the
                        // zero-arity function with no arguments yields the wrapped value.
                        if (isParcel(item))
                        {
                            members.Add(((FunctionItem)item).call(context, new GroundedValue[0]).materialize());
                        }
                        else
                        {
                            // Any other item becomes a member of length one.
                            members.Add((GroundedValue)item); // NOSONAR, safe because iterator
                        }
                    }
                    return new SimpleArrayItem(members);
                };
            }
            else
            {
                SequenceEvaluator selectEval = instr.getSelectExp().makeElaborator().eagerly();
                // OPTIMIZED FOR GENERAL USE

                PullEvaluator pullEval = instr.getForEachExp().makeElaborator().elaborateForPull();
                return context =>
                {
                    IList<GroundedValue> members = new List<GroundedValue>(8);
                    // The tracking iterator, set as current iterator of a minor context, gives
                    // select the context item, position() and last() of the for-each sequence. The
                    // outer context keeps its own focus.
                    FocusIterator iter = new FocusTrackingIterator(pullEval.Invoke(context));
                    XPathContext c2 = context.newMinorContext();
                    c2.setCurrentIterator(iter);
                    while (iter.next() != null)
                    {
                        GroundedValue value = selectEval.evaluate(c2).materialize();
                        // Members are classified by length. A lone parcel is unwrapped into the
                        // member it carries. Two or more items form one member that is itself a
                        // sequence. Zero items, or one ordinary item, form a member of that
                        // length.
                        if (value.getLength() == 1 && isParcel(value.head()))
                        {
                            members.Add(((FunctionItem)value.head()).call(context, new GroundedValue[0]).materialize());
                        }
                        else if (value.getLength() >= 2)
                        {
                            foreach (Item item in value.asIterable())
                            {
                                // A parcel mixed with other items cannot stand for part of a
                                // member, so such a mixture is rejected with XTSE4060.
                                if (isParcel(item))
                                {
                                    throw new XPathException("xsl:array-member cannot be used to create one item in the array member, only to create the entire array member",
                                        "XTSE4060");
                                }
                            }
                            members.Add(value);
                        }
                        else
                        {
                            members.Add(selectEval.evaluate(c2).materialize());
                        }
                    }

                    return new SimpleArrayItem(members);
                };
            }
        }
    }

    /**
     * Determine if an item is an array member (parcel)
     * @param item the item to be tested
     * @return true if it is a zero-arity function tagged with the array-member annotation
     */

    private static bool isParcel(Item item)
    {
        // All three tests are needed. A zero-arity function item without the xsl:array-member
        // annotation is kept as an ordinary one-item member.
        return item is FunctionItem && ((FunctionItem)item).getArity() == 0 &&
               ((FunctionItem)item).getAnnotations().includes(XSLArrayMember.ANNOTATION_NAME);
    }

    private GroundedValue memberFromValueRecord(Item valueRecord)
    {
        if (valueRecord is MapItem)
        {
            GroundedValue value = ((MapItem)valueRecord).get(valueField);
            if (value != null)
            {
                return value;
            }
        }

        throw new XPathException("In input to xsl:array, expected a value record. Found " + Err.depict(valueRecord));
    }



}

/**
 * An instruction representing an array member, to support xsl:array in XSLT 4.0.
 */
public class ArrayMemberInstr : Instruction
{

    /// <summary>
    /// Select is evaluated with the same focus as this instruction, unlike ArrayInstr, where select
    /// is driven by for-each.
    /// </summary>
    public ArrayMemberInstr(Expression select)
    {
        selectOp = new Operand(this, select, OperandRole.SAME_FOCUS_ACTION);
    }

    private readonly Operand selectOp;
    public static readonly StringValue valueField = new StringValue("value");

    /**
     * Get the expression that computes the array member
     *
     * @return the select expression
     */
    public Expression getSelectExp() {
        return selectOp.getChildExpression();
    }

    public void setSelectExp(Expression nameExp) {
        selectOp.setChildExpression(nameExp);
    }

    public override IEnumerable<Operand> operands()
    {
        return selectOp;
    }

    /**
     * Get the instruction name, for use in diagnostics
     * @return the name code of the array-member instruction
     */

    public override int getInstructionNameCode() {
        return 135;
    }

    /**
     * Determine the data type of the items returned by this expression
     * @return the type of the result of the instruction, a function item
     */

    public override ItemType getItemType() {
        // The result is the wrapper function, not the value it carries, so the static type is a
        // function type.
        return AnyFunctionType.INSTANCE;
    }

    /**
     * Compute the cardinality of the result of this expression
     *
     * @return the cardinality of the result of the instruction (it is always exactly one)
     */

    public override int getCardinality() {
        // The wrapper is produced even when the selected value is empty, so there is always
        // exactly one item.
        return StaticProperty.ALLOWS_ONE;
    }

    /**
     * Copy this expression. This makes a deep copy.
     *
     * @param rebindings variables that need to be re-bound
     * @return the copy of the original expression
     */

    public override Expression copy(RebindingMap rebindings)
    {
        ArrayMemberInstr a = new ArrayMemberInstr(getSelectExp().copy(rebindings));
        ExpressionTool.copyLocationInfo(this, a);
        return a;
    }

    /**
     * Determine the intrinsic dependencies of an expression, that is, those which are not derived
     * from the dependencies of its subexpressions. For example, position() has an intrinsic dependency
     * on the context position, while (position()+1) does not. The default implementation
     * of this method assumes that an expression has no intrinsic dependencies. This can be overridden by
     * an expression class that calls computeDependencies on its subexpressions, so that the only new
     * dependencies identified are intrinsic ones. Alternatively, if there is no easy way of computing
     * the intrinsic dependencies, the method can simply return the value {@link StaticProperty#DEPENDS_ON_RUNTIME_ENVIRONMENT}.
     *
     * @return a set of bit-significant flags identifying the "intrinsic"
     *         dependencies. The flags are documented in class
     *         {@link StaticProperty}
     */
    public override int getDependencies() {
        return getSelectExp().getDependencies() | base.getDependencies();
    }

    /**
     * Print expression (used when tracing)
     *
     * @param out The expression presenter used to display the structure
     */

    public override void export(ExpressionPresenter @out)
    {
        @out.startElement("arrayMember", this);
        getSelectExp().export(@out);
        @out.endElement();
    }

    /**
     * Get an Elaborator capable of pre-evaluating this expression if all inputs are available.
     *
     * @return an elaborator for this instruction
     */
    public override Elaborator getElaborator()
    {
        return new ArrayMemberInstrElaborator();
    }


    private class ArrayMemberInstrElaborator : ItemElaborator
    {

        public override ItemEvaluator elaborateForItem()
        {
            Expression select = ((ArrayMemberInstr)getExpression()).getSelectExp();
            SequenceEvaluator selectEval = select.makeElaborator().eagerly();

            // The value is materialized eagerly and wrapped in a zero-arity constant function
            // annotated as xsl:array-member. ArrayInstr recognizes this wrapper as a parcel and
            // unwraps it, which lets an empty or multi-item sequence become a single array member.
            return cxt => {
                GroundedValue value = selectEval.evaluate(cxt).materialize();
                ConstantFunction c = new ConstantFunction(value, SequenceType.ANY_SEQUENCE);
                return c.withAnnotationList(AnnotationList.singleton(new Annotation(XSLArrayMember.ANNOTATION_NAME),
                    cxt.getConfiguration()));
            };
        }

    }

    private GroundedValue memberFromValueRecord(Item valueRecord)
    {
        if (valueRecord is MapItem)
        {
            GroundedValue value = ((MapItem)valueRecord).get(valueField);
            if (value != null)
            {
                return value;
            }
        }

        throw new XPathException("In input to xsl:array, expected a value record. Found " + Err.depict(valueRecord));
    }


}
