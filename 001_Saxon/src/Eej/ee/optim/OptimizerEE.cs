using Saxon.Eej.ee.parallel;
using Saxon.Eej.ee.schema;
using Saxon.Eej.ee.stream;
using Saxon.Eej.ee.trans;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.accum;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.functions.registry;
using Saxon.Hej.lib;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.pattern.nodetest;
using Saxon.Hej.pattern.qname;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Hej.trans.rules;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Saxon.Hej.value;
using Saxon.Hej.z;
using Saxon.Impl.Helpers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Saxon.Eej.ee.optim
{
    /// <summary>
    /// Optimizer for the enterprise edition; it keeps no state of its own, so every rewrite reads
    /// the configuration held by the base class through config or getConfiguration().
    /// </summary>
    public class OptimizerEE : Optimizer
    {

        /// <summary>
        /// The configuration goes straight to the base class, which stores it; later calls such as
        /// config.getBooleanProperty and isOptionSet depend on that stored configuration.
        /// </summary>
        public OptimizerEE(Configuration config) : base(config)
        {
        }

        /**
        * Optimize a value comparison expression.
        *
        * @param visitor           An expression visitor
        * @param vc  the value comparison expression to be optimized
        * @param contextInfo the static type of the context item
        * @return either the original expression, or a substitute expression
        * @throws XPathException if an error is discovered during expression
        *                        rewriting
        */

        public override Expression optimizeValueComparison(
                ValueComparison vc, ExpressionVisitor visitor,
                ContextItemStaticInfo contextInfo)
        {

            // The operands and the operator are captured before the base optimizer runs. The
            // rewrites below are tried in a fixed order and the first one that applies wins:
            // constant folding, count() tests, string-length() against zero, empty-string tests,
            // comparisons with a string or integer constant, boolean literal tests, and
            // generate-id() equality. If none applies, vc itself is returned.
            Expression lhs = vc.getLhsExpression();
            Expression rhs = vc.getRhsExpression();
            OperatorSymbol op = vc.getOperator();

            // Evaluated once from the default collation in the retained static context. The
            // empty-string and string-constant rewrites further down are allowed only when this is
            // true, because they compare by codepoints and ignore any other collation.
            bool codepointComparison =
                    vc.getRetainedStaticContext().getDefaultCollationName().Equals(NamespaceConstant.CODEPOINT_COLLATION_URI);

            // The base optimizer gets the first chance. Any non-null result that differs from vc
            // is returned untouched, so the rewrites in this method act only on comparisons the
            // base class left alone.
            Expression result = base.optimizeValueComparison(vc, visitor, contextInfo);
            if (result != null && result != vc)
            {
                return result;
            }

            // These stay null unless the matching operand is a Literal. The later checks
            // isZero(...) and "is StringValue" therefore fail for every non-literal operand,
            // because null matches neither test.
            Sequence lhsValue = null;
            Sequence rhsValue = null;
            if (lhs is Literal)
            {
                lhsValue = ((Literal)lhs).getGroundedValue();
            }
            if (rhs is Literal)
            {
                rhsValue = ((Literal)rhs).getGroundedValue();
            }

            // first deal with the case where we are comparing two constant values

            if (isOptionSet(32768) &&
                    lhsValue != null && rhsValue != null)
            {
                // Both sides are constants, so the comparison is evaluated now in an early
                // evaluation context. SequenceTool.itemOrEmpty turns a null result into an empty
                // sequence, so the literal holds either a boolean or (). When evaluation needs a
                // real dynamic context, NoDynamicContextException keeps the comparison unchanged.
                try
                {
                    return Literal.makeLiteral(
                            SequenceTool.itemOrEmpty(vc.evaluateItem(visitor.getStaticContext().makeEarlyEvaluationContext())), vc);
                }
                catch (NoDynamicContextException e)
                {
                    return vc;
                }
            }

            // Every rewrite after the constant case depends on option 256. Without it the
            // comparison is returned as it stands.
            if (!isOptionSet(256))
            {
                return vc;
            }

            // first check for the count() function
            if (lhs.isCallOn(typeof(Count)) && Literal.isAtomic(rhs))
            {
                // count() on the left with an atomic literal on the right. optimizeCount returns
                // null when it has no rewrite, and the checks below then continue. A non-null
                // result is optimized again because it may be a new comparison or an exists() call
                // that allows further rewriting.
                Expression e = optimizeCount(vc, visitor, false);
                if (e != null)
                {
                    return e.optimize(visitor, contextInfo);
                }

            }
            else if (rhs.isCallOn(typeof(Count)) && Literal.isAtomic(lhs))
            {
                // count() on the right. The inverted flag makes optimizeCount read the literal
                // from the left and use the operator for the swapped operand order.
                Expression e = optimizeCount(vc, visitor, true);
                if (e != null)
                {
                    return e.optimize(visitor, contextInfo);
                }
            }

            // string-length() is never negative, so a comparison with a literal zero on the right
            // depends only on whether the string is empty. eq/le 0 becomes not(arg), ne/gt 0
            // becomes boolean(arg), ge 0 is always true and lt 0 always false. For example,
            // string-length($s) le 0 becomes not($s). Other operators fall through to the later
            // checks.
            if (lhs.isCallOn(typeof(StringLength_1)) && isZero(rhsValue))
            {
                Expression arg = ((SystemFunctionCall)lhs).getArg(0);
                switch (vc.getOperator())
                {
                    case OperatorSymbol.FEQ:
                    case OperatorSymbol.FLE:
                        return SystemFunction.makeCall("not", vc.getRetainedStaticContext(), arg);
                    case OperatorSymbol.FNE:
                    case OperatorSymbol.FGT:
                        return SystemFunction.makeCall("boolean", vc.getRetainedStaticContext(), arg);
                    case OperatorSymbol.FGE:
                        return Literal.makeLiteral(BooleanValue.TRUE, vc);
                    case OperatorSymbol.FLT:
                        return Literal.makeLiteral(BooleanValue.FALSE, vc);
                }
            }

            // Mirror case with the zero on the left, so each operator is read in reverse. 0 eq len
            // and 0 ge len become not(arg), 0 ne len and 0 lt len become boolean(arg), 0 le len is
            // always true and 0 gt len always false.
            if (rhs.isCallOn(typeof(StringLength_1)) && isZero(lhsValue))
            {
                Expression arg = ((SystemFunctionCall)rhs).getArg(0);
                switch (vc.getOperator())
                {
                    case OperatorSymbol.FEQ:
                    case OperatorSymbol.FGE:
                        return SystemFunction.makeCall("not", vc.getRetainedStaticContext(), arg);
                    case OperatorSymbol.FNE:
                    case OperatorSymbol.FLT:
                        return SystemFunction.makeCall("boolean", vc.getRetainedStaticContext(), arg);
                    case OperatorSymbol.FLE:
                        return Literal.makeLiteral(BooleanValue.TRUE, vc);
                    case OperatorSymbol.FGT:
                        return Literal.makeLiteral(BooleanValue.FALSE, vc);
                }
            }

            // If one operand is a string that is known to be of zero length, while the other is
            // known to be a string, then we can rewrite the comparison as a call on boolean() or not()

            int p0 = lhs.getItemType().getPrimitiveType();
            // Primitive type fingerprints of the two operands' static item types. They are
            // compared below with StandardNames constants for untypedAtomic, string, anyURI and
            // boolean.
            int p1 = rhs.getItemType().getPrimitiveType();

            // The left side is string-like, the right side is the literal "", the collation is
            // codepoint and an empty operand does not make the comparison true. In that case x ne
            // "" and x gt "" reduce to boolean(x). x eq "" and x le "" become not(x) only when x
            // is exactly one item, because not(()) would give true where the comparison with an
            // empty operand does not. For example, $code gt "" becomes boolean($code).
            if ((p0 == StandardNames.XS_UNTYPED_ATOMIC ||
                    p0 == StandardNames.XS_STRING ||
                     p0 == StandardNames.XS_ANY_URI)
                    && vc.getResultWhenEmpty() != BooleanValue.TRUE &&
                    rhs is Literal && ((Literal)rhs).getGroundedValue() is StringValue
                    && ((StringValue)((Literal)rhs).getGroundedValue()).isEmpty() &&
                    codepointComparison)
            {
                switch (vc.getOperator())
                {
                    case OperatorSymbol.FNE:
                    case OperatorSymbol.FGT:
                        return SystemFunction.makeCall("boolean", vc.getRetainedStaticContext(), lhs);
                    case OperatorSymbol.FEQ:
                    case OperatorSymbol.FLE:
                        if (lhs.getCardinality() == StaticProperty.EXACTLY_ONE)
                        {
                            return SystemFunction.makeCall("not", vc.getRetainedStaticContext(), lhs);
                        }
                        break;
                    default:
                        break;
                }
            }

            // Mirror of the previous test with "" on the left. "" ne x and "" lt x become
            // boolean(x), while "" eq x and "" ge x become not(x) only for a singleton x. Every
            // other operator breaks out and continues to the constant-comparison rewrites.
            if ((p1 == StandardNames.XS_UNTYPED_ATOMIC ||
                     p1 == StandardNames.XS_STRING ||
                     p1 == StandardNames.XS_ANY_URI)
                    && vc.getResultWhenEmpty() != BooleanValue.TRUE &&
                    lhs is Literal && ((Literal)lhs).getGroundedValue() is StringValue
                    && ((StringValue)((Literal)lhs).getGroundedValue()).isEmpty() &&
                    codepointComparison)
            {
                switch (vc.getOperator())
                {
                    case OperatorSymbol.FNE:
                    case OperatorSymbol.FLT:
                        return SystemFunction.makeCall("boolean", vc.getRetainedStaticContext(), rhs);
                    case OperatorSymbol.FEQ:
                    case OperatorSymbol.FGE:
                        if (rhs.getCardinality() == StaticProperty.EXACTLY_ONE)
                        {
                            return SystemFunction.makeCall("not", vc.getRetainedStaticContext(), rhs);
                        }
                        break;
                    default:
                        break;
                }
            }

            // Further rewrites if one operand is a string literal and the other is
            // a string-like singleton: we use a comparison against a string constant

            if (vc.getResultWhenEmpty() != BooleanValue.TRUE &&
                    rhsValue is StringValue &&
                    lhs.getCardinality() == StaticProperty.EXACTLY_ONE &&
                    codepointComparison &&
                    BuiltInAtomicType.isStringLike(lhs.getItemType()))
            {
                // A string literal on the right and an exactly-one string-like left side become a
                // CompareToStringConstant holding the literal's Unicode string, provided the
                // collation is codepoint and an empty operand cannot yield true. For example,
                // @type eq "x", with a single @type, compares against a fixed string.
                return new CompareToStringConstant(lhs, vc.getOperator(),
                        ((StringValue)rhsValue).getUnicodeStringValue());
            }

            if (vc.getResultWhenEmpty() != BooleanValue.TRUE &&
                    lhsValue is StringValue &&
                    rhs.getCardinality() == StaticProperty.EXACTLY_ONE &&
                    codepointComparison &&
                    BuiltInAtomicType.isStringLike(rhs.getItemType()))
            {
                // Same rewrite with the literal on the left. The non-literal operand moves to the
                // first position and OperatorInfo.inverse supplies the operator for the swapped
                // order, so "abc" lt $s is held as $s gt "abc".
                return new CompareToStringConstant(rhs, OperatorInfo.inverse(vc.getOperator()),
                        ((StringValue)lhsValue).getUnicodeStringValue());
            }

            // Comparisons of a numeric singleton with an integer literal

            if (rhsValue is Int64Value &&
                    lhs.getCardinality() == StaticProperty.EXACTLY_ONE &&
                    NumericType.isNumericType(lhs.getItemType()))
            {
                // An integer literal on the right and a single numeric value on the left become a
                // CompareToIntegerConstant that carries the literal as a long.
                return new CompareToIntegerConstant(lhs, vc.getOperator(),
                    ((Int64Value)rhsValue).longValue());
            }

            if (lhsValue is Int64Value &&
                    rhs.getCardinality() == StaticProperty.EXACTLY_ONE &&
                    NumericType.isNumericType(rhs.getItemType()))
            {
                // Mirror case with the integer literal on the left; the operator is inverted for
                // the swapped order, so 5 lt $n is held as $n gt 5.
                return new CompareToIntegerConstant(rhs, OperatorInfo.inverse(vc.getOperator()),
                    ((Int64Value)lhsValue).longValue());
            }

            // Both sides are boolean-typed. Only eq and ne, with both operands exactly one and at
            // least one of them a literal, are simplified below.
            if (p0 == StandardNames.XS_BOOLEAN && p1 == StandardNames.XS_BOOLEAN)
            {
                if (op == OperatorSymbol.FEQ || op == OperatorSymbol.FNE)
                {
                    if (lhs.getCardinality() == StaticProperty.EXACTLY_ONE && rhs.getCardinality() == StaticProperty.EXACTLY_ONE)
                    {
                        if (lhs is Literal || rhs is Literal)
                        {
                            Literal boolLiteral = (Literal)(lhs is Literal ? lhs : rhs);
                            Expression other = lhs is Literal ? rhs : lhs;
                            // Compares the operator and the literal's value to decide between the
                            // operand itself and its negation. x eq false() and x ne true() become
                            // not(x); x eq true() and x ne false() return x itself. For example,
                            // with op eq and literal false, (true != false) holds, so not(x) is
                            // built.
                            if ((op == OperatorSymbol.FEQ) != ((BooleanValue)boolLiteral.getGroundedValue()).getBooleanValue())
                            {
                                // The new not() call takes vc's location and is optimized again,
                                // because not() of a comparison may simplify further.
                                Expression test = SystemFunction.makeCall("not", vc.getRetainedStaticContext(), other);
                                ExpressionTool.copyLocationInfo(vc, test);
                                return test.optimize(visitor, contextInfo);
                            }
                            else
                            {
                                // The other operand is already a single boolean equal to the
                                // comparison's result, so it replaces vc with no wrapper.
                                return other;
                            }
                        }
                    }
                }
            }

            // Handle special cases like generate-id()=generate-id()

            if (lhs.isCallOn(typeof(GenerateId_1)) && rhs.isCallOn(typeof(GenerateId_1)))
            {
                // generate-id(a) eq generate-id(b), where neither argument allows more than one
                // item, becomes an IdentityComparison a is b. Only eq is rewritten; other
                // operators fall through to the final return.
                SystemFunctionCall gid0 = (SystemFunctionCall)lhs;
                SystemFunctionCall gid1 = (SystemFunctionCall)rhs;
                if (!Cardinality.allowsMany(gid0.getArg(0).getCardinality()) &&
                        !Cardinality.allowsMany(gid1.getArg(0).getCardinality()))
                {
                    if (op == OperatorSymbol.FEQ)
                    {
                        // The identity comparison is flagged with setGenerateIdEmulation(true),
                        // takes vc's location, and is type-checked before being optimized, because
                        // it is a new node that has not yet been through type checking.
                        Expression test = new IdentityComparison(gid0.getArg(0), OperatorSymbol.IS, gid1.getArg(0));
                        ((IdentityComparison)test).setGenerateIdEmulation(true);
                        ExpressionTool.copyLocationInfo(vc, test);
                        return test.typeCheck(visitor, contextInfo).optimize(visitor, contextInfo);
                    }
                }
            }

            // No rewrite applied, so the original comparison stays in the tree.
            return vc;
        }

        /// <summary>
        /// Uses the schema type of the context node to judge an axis step. Depending on the case it
        /// warns that the step can select nothing, replaces it with an empty sequence, narrows the
        /// step's item type, wraps it in FirstItemExpression when at most one child can match, or
        /// rewrites a descendant step as a child step followed by a further step. Warnings appear
        /// only when warnings is true, although some replacements happen either way; every case
        /// that cannot be decided returns expr.
        /// </summary>
        public override Expression checkAxisExprAgainstSchema(
                AxisExpression expr, ExpressionVisitor visitor,
                ContextItemStaticInfo contextInfo, bool warnings)
        {

            StaticContext env = visitor.getStaticContext();
            Configuration config = env.getConfiguration();

            ItemType contextItemType = contextInfo.getItemType();
            // The schema comes from the visitor first and falls back to the schema imported into
            // the static context when the visitor has none.
            Schema schemaType = visitor.getSchemaForTypeChecking();

            NodeTest test = expr.getNodeTest();

            if (schemaType == null)
            {
                schemaType = env.getImportedSchema();
            }

            // Nothing can be inferred without a node test or when the context item type is not an
            // XNodeType, so the step is returned as is.
            if (!(test != null && contextItemType is XNodeType))
            {
                return expr;
            }

            GNodeType parentType;
            // Content type of the context node. Every later decision, such as simple against
            // complex type, empty content or permitted children, is taken from this type.
            SchemaType parentSchemaType = ((XNodeType)contextItemType).getContentType();
            int axis = expr.getAxis();

            // If we are not running under a schema-aware configuration, we know we won't find any
            // typed nodes, so path expressions are evaluated conservatively.

            if (!env.getPackageData().isSchemaAware())
            {
                // Outside a schema-aware package no node can carry a type annotation other than
                // the generic ones listed here. A test that demands any other content type
                // therefore matches nothing, and the step becomes an empty sequence. For example,
                // child::element(*, xs:integer) compiles to ().
                SchemaType selectedItemsType = AnyType.INSTANCE;
                if (test is GNodeType)
                {
                    selectedItemsType = ((GNodeType)test).getContentType();
                }
                if (selectedItemsType != AnyType.INSTANCE &&
                        selectedItemsType != Untyped.INSTANCE &&
                        selectedItemsType != AnySimpleType.INSTANCE &&
                        selectedItemsType != BuiltInAtomicType.ANY_ATOMIC &&
                        selectedItemsType != BuiltInAtomicType.UNTYPED_ATOMIC &&
                        selectedItemsType != BuiltInAtomicType.STRING)
                {
                    if (warnings)
                    {
                        visitor.issueWarning("The " + AxisInfo.axisName[axis] +
                            " axis will never select any typed nodes, because the expression is being compiled in an " +
                            "environment that is not schema-aware", "SXWN9037", expr.getLocation());
                    }
                    return Literal.makeEmptySequence();
                }
            }

            // Primitive type of the context item; it is used only to describe the starting node as
            // an attribute in a warning message.
            int type = contextItemType.getPrimitiveType();
            int fp = -1;
            StructuredQName name = null;

            // fp and name are set only for a named element test; for any other test fp stays -1
            // and name stays null, and the later branches check fp == -1 or name == null to choose
            // between the named and unnamed cases.
            if (test is NamedXNodePredicate && ((NamedXNodePredicate)test).getNodeKind() == Type.ELEMENT)
            {
                fp = ((NamedXNodePredicate)test).getRequiredFingerprint();
                name = ((NamedXNodePredicate)test).getMatchingNodeName();
            }

            // A simple-typed starting node: this branch only issues warnings, and it returns expr
            // unchanged.
            if (parentSchemaType.isSimpleType())
            {
                // navigating from an element or attribute with a simple type
                if (warnings)
                {
                    // Child and descendant axes cannot reach any node of these kinds from an
                    // element or attribute with simple content, so a warning is issued when the
                    // test's kinds fall entirely within parent node kinds plus attributes.
                    if ((axis == AxisInfo.CHILD || axis == AxisInfo.DESCENDANT || axis == AxisInfo.DESCENDANT_OR_SELF) &&
                            UType.PARENT_NODE_KINDS.union(UType.ATTRIBUTE).subsumes(test.getUType()))
                    {
                        visitor.issueWarning("The " + AxisInfo.axisName[axis] +
                            " axis will never select any " + test.getUType() +
                            " nodes when starting at " +
                            (type == Type.ATTRIBUTE ? "an attribute node" : getStartingNodeDescription(parentSchemaType)),
                            "SXWN9037", expr.getLocation());
                    }
                    else if (axis == AxisInfo.CHILD && test.getUType().Equals(UType.TEXT) &&
                            expr.getParentExpression() is Atomizer)
                    {
                        // text() under an atomizer on a simple-content element triggers an
                        // advisory warning only; the step is kept.
                        visitor.issueWarning("Selecting the text nodes of an element with simple content " +
                                "may give the wrong answer in the presence of comments or processing instructions. " +
                                "It is usually better to omit the '/text()' step", "SXWN9037", expr.getLocation());
                    }
                    else if (axis == AxisInfo.ATTRIBUTE)
                    {
                        // A simple-typed element can carry attributes only if some complex type
                        // extending its type allows them. With a PreparedSchema every extension is
                        // searched: for an unnamed test, any extension that allows attributes; for
                        // a named test, any extension that declares an attribute use of that name.
                        // A SchemaException counts as no match. Without a PreparedSchema, found
                        // stays false and the warning follows.
                        bool found = false;
                        if (schemaType is PreparedSchema)
                        {
                            PreparedSchema pps = (PreparedSchema)schemaType;
                            if (fp == -1)
                            {
                                foreach (UserComplexType ct in pps.getExtensionsOfType(parentSchemaType))
                                {
                                    if (ct.allowsAttributes(schemaType))
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                foreach (ComplexType ct in pps.getExtensionsOfType(parentSchemaType))
                                {
                                    try
                                    {
                                        if (ct.getAttributeUseType(name, schemaType) != null)
                                        {
                                            found = true;
                                            break;
                                        }
                                    }
                                    catch (SchemaException e)
                                    {
                                        // ignore, assume there was no match
                                    }
                                }
                            }
                        }
                        if (!found)
                        {
                            visitor.issueWarning("The " + AxisInfo.axisName[axis] +
                                    " axis will never select " + (name == null ? "any attribute nodes" : ("an attribute node named " + getDiagnosticName(name, env))) +
                                " when starting at " + getStartingNodeDescription(parentSchemaType),
                                    "SXWN9037", expr.getLocation());
                        }
                    }
                }
                return expr;

            }

            // navigating from an element with a complex type ...

            if (((ComplexType)parentSchemaType).isSimpleContent() &&
                    (axis == AxisInfo.CHILD || axis == AxisInfo.DESCENDANT || axis == AxisInfo.DESCENDANT_OR_SELF))
            {
                // A complex type with simple content has no element, text or other parent-kind
                // children. A child or descendant test limited to those kinds therefore becomes an
                // empty sequence, and a warning is also issued when enabled.
                if (UType.PARENT_NODE_KINDS.subsumes(test.getUType()))
                {
                    if (warnings)
                    {
                        visitor.issueWarning("The " + AxisInfo.axisName[axis] +
                            " axis will never select any " + test.getUType() +
                            " nodes when starting at " +
                            getStartingNodeDescription(parentSchemaType) +
                            ", as this type requires simple content",
                            "SXWN9037", expr.getLocation());
                    }
                    return Literal.makeEmptySequence();
                }
            }

            // pschema is null when the schema is not a PreparedSchema, and the empty-content
            // inference below is then skipped.
            PreparedSchema pschema = schemaType as PreparedSchema;

            if (pschema != null)
            {
                // see if anything can be inferred about the child elements
                if (((ComplexType)parentSchemaType).isEmptyContent() &&
                        (axis == AxisInfo.CHILD || axis == AxisInfo.DESCENDANT || axis == AxisInfo.DESCENDANT_OR_SELF))
                {
                    // An instance may really be of a type derived from the declared one. If any
                    // extension of the empty-content type has non-empty content, the step is kept;
                    // only when all extensions are empty does it become an empty sequence.
                    foreach (UserComplexType ct in pschema.getExtensionsOfType(parentSchemaType))
                    {
                        if (!((ComplexType)ct).isEmptyContent())
                        {
                            return expr;
                        }
                    }
                    if (warnings)
                    {
                        visitor.issueWarning("The " + AxisInfo.axisName[axis] +
                                " axis will never select any nodes when starting at " +
                                getStartingNodeDescription(parentSchemaType) +
                                ", as this type requires empty content",
                                "SXWN9037", expr.getLocation());
                    }
                    return Literal.makeEmptySequence();
                }
            }

            if (axis == AxisInfo.ATTRIBUTE)
            {
                // Unnamed attribute test: at most a warning is issued when the type allows no
                // attributes, and the step is kept either way.
                if (fp == -1)
                {
                    if (warnings)
                    {
                        if (!((ComplexType)parentSchemaType).allowsAttributes(schemaType))
                        {
                            visitor.issueWarning("The complex type " + parentSchemaType.getDescription() +
                                " allows no attributes other than the standard attributes in the xsi namespace",
                                "SXWN9037", expr.getLocation());
                        }
                    }
                }
                else
                {
                    try
                    {
                        SchemaType attr;
                        // The four xsi attributes get their fixed built-in types: xsi:type is a
                        // QName, xsi:schemaLocation a list of anyURI,
                        // xsi:noNamespaceSchemaLocation an anyURI and xsi:nil a boolean. Any other
                        // name is looked up among the complex type's attribute uses.
                        if (fp == StandardNames.XSI_TYPE)
                        {
                            attr = BuiltInAtomicType.QNAME;
                        }
                        else if (fp == StandardNames.XSI_SCHEMA_LOCATION)
                        {
                            attr = BuiltInListType.ANY_URIS;
                        }
                        else if (fp == StandardNames.XSI_NO_NAMESPACE_SCHEMA_LOCATION)
                        {
                            attr = BuiltInAtomicType.ANY_URI;
                        }
                        else if (fp == StandardNames.XSI_NIL)
                        {
                            attr = BuiltInAtomicType.BOOLEAN;
                        }
                        else
                        {
                            attr = ((ComplexType)parentSchemaType).getAttributeUseType(name, schemaType);
                        }
                        // No attribute use exists for the name. With warnings enabled, the warning
                        // is issued and the step becomes an empty sequence; otherwise control
                        // falls through and expr is returned unchanged.
                        if (attr == null)
                        {
                            if (warnings)
                            {
                                visitor.issueWarning("The complex type " + parentSchemaType.getDescription() +
                                    " does not allow an attribute named " + getDiagnosticName(name, env),
                                    "SXWN9037", expr.getLocation());
                                return Literal.makeEmptySequence();
                            }
                        }
                        else
                        {
                            // The step's item type is narrowed to an attribute with this name test
                            // and the declared attribute type, so later type checks see the
                            // precise type.
                            parentType = new NamedXNodeType(Type.ATTRIBUTE, test.getQNameTest(), attr, false, config);
                            expr.setItemType(parentType);
                            // no other information is available
                        }
                    }
                    catch (SchemaException e)
                    {
                        // no action, the error will be reported by other means
                    }
                }
            }
            else if (axis == AxisInfo.CHILD && test.getUType().Equals(UType.ELEMENT))
            {
                // We know the results will satisfy the test: but we can filter
                // them out if we know they will never be present
                try
                {
                    // Starts from the test's own fingerprint. For an unnamed child::* test, name
                    // is null, and the fingerprint is taken from the permitted children when
                    // exactly one is allowed.
                    int childFingerprint = fp;
                    if (name == null)
                    {
                        // An element wildcard means any child may appear, so nothing can be
                        // inferred.
                        if (((ComplexType)parentSchemaType).containsElementWildcard(schemaType))
                        {
                            return expr;
                        }
                        // With no permitted children the step selects nothing and becomes an empty
                        // sequence. With exactly one, that child's fingerprint is used for the
                        // type lookup below. With two or more, the step is left alone.
                        IntHashSet permittedChildren = new IntHashSet();
                        ((ComplexType)parentSchemaType).gatherAllPermittedChildren(schemaType, permittedChildren, false);
                        if (permittedChildren.isEmpty())
                        {
                            if (warnings)
                            {
                                visitor.issueWarning("The complex type " + parentSchemaType.getDescription() +
                                    " does not allow children",
                                    "SXWN9037", expr.getLocation());
                            }
                            return Literal.makeEmptySequence();
                        }
                        else if (permittedChildren.size() == 1)
                        {
                            // The set has exactly one member at this point, so hasNext() succeeds
                            // and childFingerprint receives that member.
                            IntIterator it = permittedChildren.iterator();
                            if (it.hasNext())
                            {
                                childFingerprint = it.next();
                            }
                        }
                        else
                        {
                            return expr;
                        }
                    }
                    // Declared type of the child particle with this fingerprint; null means the
                    // complex type does not allow such a child.
                    SchemaType child = ((ComplexType)parentSchemaType).getElementParticleType(childFingerprint, schemaType, true);
                    if (child == null)
                    {
                        if (warnings)
                        {
                            // Builds the warning text. When the permitted-children set does not
                            // contain -1, it looks for a permitted child with the same local name
                            // but a different fingerprint, as a hint about namespaces. For
                            // example, a test for unprefixed item where the schema allows
                            // Q{ns}item produces "Perhaps the namespace is missing, and Q{ns}item
                            // was intended?".
                            StructuredQName nn = config.getNamePool().getStructuredQName(childFingerprint);
                            string expl = "The complex type " + parentSchemaType.getDescription() +
                                " does not allow a child element named " + getDiagnosticName(nn, env);
                            // See if this is a namespace problem
                            IntHashSet globalsAndLocals = new IntHashSet();
                            ((ComplexType)parentSchemaType).gatherAllPermittedChildren(schemaType, globalsAndLocals, false);
                            if (!globalsAndLocals.contains(-1))
                            {
                                IntIterator it = globalsAndLocals.iterator();
                                while (it.hasNext())
                                {
                                    int i = it.next();
                                    StructuredQName gg = config.getNamePool().getStructuredQName(i);
                                    if (gg.getLocalPart().Equals(nn.getLocalPart()) && i != childFingerprint)
                                    {
                                        expl = expl + ". Perhaps the namespace is " +
                                                (nn.hasURI(NamespaceUri.NULL) ? "missing" : "wrong") +
                                                ", and " + gg.getEQName() + " was intended?";
                                        break;
                                    }
                                }
                            }
                            visitor.issueWarning(expl, "SXWN9037", expr.getLocation());
                        }
                        return Literal.makeEmptySequence();
                    }
                    else
                    {
                        // The step's item type is narrowed to the declared child type, and its
                        // static properties are reset so that cardinality and similar values are
                        // computed again from the new type.
                        parentType = new NamedXNodeType(
                                Type.ELEMENT, test.getQNameTest(), child, true, config);
                        expr.setItemType(parentType);
                        int card = ((ComplexType)parentSchemaType).getElementParticleCardinality(
                                childFingerprint, schemaType, true);
                        ExpressionTool.resetStaticProperties(expr);
                        if (card == StaticProperty.ALLOWS_ZERO)
                        {
                            // we knew it was allowed by the type, but the schema component is nillable or has a fixed value
                            StructuredQName eeName = config.getNamePool().getStructuredQName(childFingerprint);
                            // This warning is issued whatever the value of warnings, and the step
                            // is replaced by an empty sequence.
                            visitor.issueWarning("The complex type " + parentSchemaType.getDescription() +
                                    " appears not to allow a child element named " + getDiagnosticName(eeName, env),
                                "SXWN9037", expr.getLocation());
                            return Literal.makeEmptySequence();
                        }
                        // When the schema allows at most one such child, the step is wrapped in
                        // FirstItemExpression so that only the first item is selected. This is
                        // skipped when the parent is already a FirstItemExpression or when
                        // optimizing for pattern matching.
                        if (!Cardinality.allowsMany(card) && !(expr.getParentExpression() is FirstItemExpression) && !visitor.isOptimizeForPatternMatching())
                        {
                            return FirstItemExpression.makeFirstItemExpression(expr);
                        }
                    }
                }
                catch (SchemaException e)
                {
                    // no action, the error will be reported by other means
                }
            }
            else if (axis == AxisInfo.DESCENDANT && test.getUType().Equals(UType.ELEMENT) && fp != -1)
            {
                // if the child element with this fingerprint is always found at the same depth, we can
                // replace the subtree exploration by a simple child step followed by a further step

                try
                {
                    // Collects every element fingerprint that may occur anywhere below the parent
                    // type. If the set contains -1, no exact conclusion is possible and the step
                    // is kept.
                    IntHashSet descendants = new IntHashSet();
                    ((ComplexType)parentSchemaType).gatherAllPermittedDescendants(schemaType, descendants);
                    if (descendants.contains(-1))
                    {
                        return expr;
                    }

                    // For each permitted child: if the child is the target element itself,
                    // isNestable becomes true; if the child's complex type can contain the target
                    // below it, maybeUnnestable becomes true. Either way the child joins distinct,
                    // the set of children through which the target can be reached.
                    if (descendants.contains(fp))
                    {
                        IntHashSet gat = new IntHashSet();
                        ((ComplexType)parentSchemaType).gatherAllPermittedChildren(schemaType, gat, false);
                        IntHashSet distinct = new IntHashSet();
                        bool isNestable = false;
                        bool maybeUnnestable = false;
                        IntIterator it = gat.iterator();
                        while (it.hasNext())
                        {
                            int i = it.next();
                            if (i == fp) {
                                distinct.add(i);
                                isNestable = true;
                            }
                            SchemaType st = ((ComplexType)parentSchemaType).getElementParticleType(i, schemaType, true);
                            if (st == null)
                            {
                                // A permitted child must always have a particle type; a missing
                                // one throws an AssertionError instead of being ignored.
                                throw new AssertionError("Can't find type for child element " + i);
                            }
                            if (st is ComplexType)
                            {
                                IntHashSet gatt = new IntHashSet();
                                ((ComplexType)st).gatherAllPermittedDescendants(schemaType, gatt);
                                if (gatt.contains(fp)) {
                                    distinct.@add(i);
                                    maybeUnnestable = true;
                                }
                            }
                        }
                       
                        // we know the results will satisfy the test, but we need to assess the cardinality

                        parentType = (GNodeType)test.getItemType();
                        // The results are known to satisfy the test, so the test's own item type
                        // becomes the step's item type before any further narrowing.
                        expr.setItemType(parentType);

                        if (maybeUnnestable)
                        {
                            // When matches may lie deeper than one level, the parent type is asked
                            // for the declared type of that descendant element. The item type is
                            // narrowed only when the answer is more specific than anyType.
                            SchemaType fpt = ((ComplexType)parentSchemaType).getDescendantElementType(schemaType, fp);
                            if (fpt != AnyType.INSTANCE)
                            {
                                parentType = new NamedXNodeType(Type.ELEMENT, test.getQNameTest(), fpt, true, config);
                                expr.setItemType(parentType);
                            }
                        }

                        // When some permitted children cannot lead to the target, descendant::x
                        // becomes child::(union of useful children) followed by a second step.
                        // That second step uses self when x occurs only as a direct child,
                        // descendant-or-self when it may be a child and also deeper, and
                        // descendant when it is never a direct child. For example, with children
                        // a, b, c where only b contains x, the step becomes
                        // child::b/descendant::x.
                        if (distinct.size() < gat.size())
                        {
                            XNodeType un = makeUnionNodeTest(distinct, config);
                            AxisExpression ae0 = new AxisExpression(AxisInfo.CHILD, un);
                            ExpressionTool.copyLocationInfo(expr, ae0);

                            int axis2 = isNestable ? (maybeUnnestable ? AxisInfo.DESCENDANT_OR_SELF : AxisInfo.SELF) : AxisInfo.DESCENDANT;
                            AxisExpression ae2 = new AxisExpression(axis2, parentType);
                            ExpressionTool.copyLocationInfo(expr, ae2);
                            Expression ae = ExpressionTool.makePathExpression(ae0, ae2);
                            ExpressionTool.copyLocationInfo(expr, ae);
                            return ae.typeCheck(visitor, contextInfo);
                        }
                    }
                    else if (warnings)
                    {
                        // The target cannot occur anywhere below the parent type. Only a warning
                        // is issued, and the step is kept.
                        visitor.issueWarning("The complex type " + parentSchemaType.getDescription() +
                                " does not allow a descendant element named " + getDiagnosticName(name, env),
                            "SXWN9037", expr.getLocation());
                    }

                }
                catch (SchemaException e)
                {
                    // can't happen
                    throw new AssertionError(e);
                }
            }

            return expr;
        }

        private static string getDiagnosticName(StructuredQName name, StaticContext env)
        {
            // A name with no namespace is shown by its local part. Otherwise the first in-scope
            // prefix bound to the URI gives prefix:local, for example p:item. A zero-length
            // prefix, or no binding at all, falls back to the Q{uri}local form.
            NamespaceUri uri = name.getNamespaceUri();
            if (uri.isEmpty())
            {
                return name.getLocalPart();
            }
            NamespaceResolver resolver = env.getNamespaceResolver();
            IEnumerator<string> prefixes = resolver.iteratePrefixes();
            while (prefixes.MoveNext())
            {
                string prefix = prefixes.Current;
                if (uri.Equals(resolver.getURIForPrefix(prefix, true)))
                {
                    if (prefix.Length == 0)
                    {
                        return "Q{" + uri + "}" + name.getLocalPart();
                    }
                    else
                    {
                        return prefix + ":" + name.getLocalPart();
                    }
                }
            }
            return "Q{" + uri + "}" + name.getLocalPart();
        }

        private static string getStartingNodeDescription(SchemaType type)
        {
            // Rewrites type descriptions that start with "of element" or "of attribute", so "of
            // element foo" becomes "a valid element named foo". Any other description becomes "a
            // node with simple type ..." or "a node with complex type ...".
            string desc = type.getDescription();
            if (desc.StartsWith("of element"))
            {
                return "a valid element named" + desc.Substring("of element".Length);
            }
            else if (desc.StartsWith("of attribute"))
            {
                return "a valid attribute named" + desc.Substring("of attribute".Length);
            }
            return "a node with " + (type.isSimpleType() ? "simple" : "complex") + " type " + desc;
        }

        private static XNodeType makeUnionNodeTest(IntHashSet elements, Configuration config)
        {
            // Builds one SpecificQNameTest for each fingerprint in the set and combines them in a
            // UnionQNameTest, giving an element type that matches any of those names.
            IList<QNameTest> list = new List<QNameTest>(elements.size());
            IntIterator iter = elements.iterator();
            while (iter.hasNext())
            {
                int name = iter.next();
                list.Add(new SpecificQNameTest(config.getNamePool(), name));
            }

            UnionQNameTest qnt = new UnionQNameTest(list);
            return new NamedXNodeType(Type.ELEMENT, qnt, config);
        }

        private static bool isZero(Sequence v)
        {
            // True only for a numeric value equal to zero, so 0, 0.0 and 0e0 all qualify. A null
            // sequence or a non-numeric value fails the type test and gives false.
            return v is NumericValue && ((NumericValue)v).compareTo(0L) == 0;
        }

        /**
        * Optimize an expression of the form count(A) eq n or count(a) = n
        * @param vc the expression to be optimized
        * @param visitor an expression visitor
        * @param inverted true if the count() function appears on the right hand side
        * @return null if there is no optimization; otherwise an expression that will compute
        * an equivalent result (possibly an expression which itself requires further optimization)
        */
        private Expression optimizeCount(
                ValueComparison vc, ExpressionVisitor visitor,
                            bool inverted)
        {

            // Takes the argument of count(). unordered(true, false) lets that argument drop
            // ordering, because the count does not depend on the order of the items.
            Expression ex = ((SystemFunctionCall)(inverted ? vc.getRhsExpression() : vc.getLhsExpression())).getArg(0);
            ex = ex.unordered(true, false);
            // The literal is on the opposite side from count(). When inverted is true, the
            // operator is swapped for the reversed order, so 3 lt count($x) is handled as
            // count($x) gt 3.
            AtomicValue compareTo = (AtomicValue)((Literal)(inverted ? vc.getLhsExpression() : vc.getRhsExpression())).getGroundedValue();
            OperatorSymbol op = inverted ? OperatorInfo.inverse(vc.getOperator()) : vc.getOperator();
            // Against zero, eq and le become empty(A), ne and gt become exists(A), ge is always
            // true and lt always false, because a count is never negative.
            if (isZero(compareTo))
            {
                if (op == OperatorSymbol.FEQ || op == OperatorSymbol.FLE)
                {
                    Expression ee = SystemFunction.makeCall("empty", vc.getRetainedStaticContext(), ex);
                    trace("Rewrite count()=0 as:", ee);
                    return ee;
                }
                else if (op == OperatorSymbol.FNE || op == OperatorSymbol.FGT)
                {
                    Expression ee = SystemFunction.makeCall("exists", vc.getRetainedStaticContext(), ex);
                    trace("Rewrite count()>0 as:", ee);
                    return ee;
                }
                else if (op == OperatorSymbol.FGE)
                {
                    return Literal.makeLiteral(BooleanValue.TRUE, vc);
                }
                else
                {
                    return Literal.makeLiteral(BooleanValue.FALSE, vc);
                }
            }
            else if (compareTo is NumericValue)
            {
                long comp;
                if (compareTo is IntegerValue)
                {
                    // An integer comparand is used directly. NaN equals nothing, so only ne yields
                    // true. A whole double or decimal such as 3.0 becomes 3. A fraction cannot
                    // equal a count, so eq is false and ne is true, while gt/ge and lt/le are
                    // rounded as in the notes below.
                    comp = ((IntegerValue)compareTo).longValue();
                }
                else if (compareTo.isNaN())
                {
                    return Literal.makeLiteral(BooleanValue.get(op == OperatorSymbol.FNE), vc);
                }
                else if (((NumericValue)compareTo).isWholeNumber())
                {
                    comp = ((NumericValue)compareTo).longValue();
                }
                else
                {
                    // non-integral number such as 1.1
                    if (op == OperatorSymbol.FEQ)
                    {
                        return Literal.makeLiteral(BooleanValue.FALSE, vc);
                    }
                    else if (op == OperatorSymbol.FNE)
                    {
                        return Literal.makeLiteral(BooleanValue.TRUE, vc);
                    }
                    else if (op == OperatorSymbol.FGT || op == OperatorSymbol.FGE)
                    {
                        comp = ((NumericValue)compareTo).ceiling().longValue();
                        op = OperatorSymbol.FGE;        // e.g. count(x)>2.1 becomes count(x) >= 3
                    }
                    else
                    {
                        comp = ((NumericValue)compareTo).floor().longValue();
                        op = OperatorSymbol.FLE;        // e.g. count(x)<2.1 becomes count(x) <= 2
                    }
                }

                // If the comparison number is negative (or count(x) >= 0, from a negative fraction such as count(x) > -0.5)

                if (comp < 0 || comp == 0 && op == OperatorSymbol.FGE)
                {
                    // A negative bound, or ge 0 produced by a negative fraction, settles the
                    // result: eq, le and lt are false, and ne, gt and ge are true. For example,
                    // count($x) gt -0.5 becomes ge 0, which is always true.
                    Literal result;
                    if (op == OperatorSymbol.FEQ || op == OperatorSymbol.FLE || op == OperatorSymbol.FLT)
                    {
                        result = Literal.makeLiteral(BooleanValue.FALSE, vc);
                    }
                    else
                    {
                        result = Literal.makeLiteral(BooleanValue.TRUE, vc);
                    }

                    return result;
                }

                if (comp > int.MaxValue)
                {
                    // A bound above int.MaxValue is treated as a count no sequence reaches: eq, ge
                    // and gt become false, and ne, lt and le become true.
                    Literal result;
                    if (op == OperatorSymbol.FEQ || op == OperatorSymbol.FGE || op == OperatorSymbol.FGT)
                    {
                        result = Literal.makeLiteral(BooleanValue.FALSE, vc);
                    }
                    else
                    {
                        result = Literal.makeLiteral(BooleanValue.TRUE, vc);
                    }

                    return result;
                }

                if (ex is TailExpression || ex.isCallOn(typeof(Subsequence_2)))
                {
                    // Don't use the rewrite for subsequence(), because we don't know what the
                    // length of the written-out supplied expression will be
                    return null;
                }

                // For eq, ne, lt and le, count(A) op N becomes count(subsequence(A, 1, N+1)) op N,
                // so at most N+1 items are ever read, which is enough to decide the result. For
                // example, count($x) eq 3 becomes count(subsequence($x, 1, 4)) eq 3.
                if (op == OperatorSymbol.FEQ || op == OperatorSymbol.FNE
                        || op == OperatorSymbol.FLT || op == OperatorSymbol.FLE)
                {
                    // rewrite count(A) op N as count(subsequence(A, 1, N+1)) op N
                    Expression se = SystemFunction.makeCall(
                            "subsequence",
                            vc.getRetainedStaticContext(), ex,
                            Literal.makeLiteral(Int64Value.PLUS_ONE, vc),
                            Literal.makeLiteral(Int64Value.makeIntegerValue(comp + 1), vc)
                    );

                    Expression comparison = new CompareToIntegerConstant(SystemFunction.makeCall("count",
                            vc.getRetainedStaticContext(), se), op, comp);
                    trace("Rewrite count()~N as:", comparison);
                    ExpressionTool.copyLocationInfo(vc, comparison);
                    return comparison;

                }
                else if (op == OperatorSymbol.FGT || op == OperatorSymbol.FGE)
                {
                    // For gt and ge, the test becomes whether any item exists from a given
                    // position on: position N for ge and N+1 for gt. For example, count($x) gt 2
                    // becomes exists of the items of $x from position 3.
                    TailExpression test = new TailExpression(ex,
                            (op == OperatorSymbol.FGE ? (int)comp : (int)(comp + 1)));
                    ExpressionTool.copyLocationInfo(vc, test);
                    Expression ee = SystemFunction.makeCall("exists", vc.getRetainedStaticContext(), test);
                    ExpressionTool.copyLocationInfo(vc, ee);
                    trace("Rewrite count()>=N as:", ee);
                    return ee;
                }
            }
            // A non-numeric comparand has no count rewrite, so the caller keeps the comparison.
            return null;
        }


        public override Expression optimizeGeneralComparison(
                ExpressionVisitor visitor, GeneralComparison gc,
                bool backwardsCompatible, ContextItemStaticInfo contextItemType)
        {

            if (gc is GeneralEqualityEE || backwardsCompatible)
            {
                return gc; // don't apply these rewrites recursively, nor to a 1.0 comparison
            }

            if (!"EE".Equals(visitor.getTargetEdition()))
            {
                // No rewriting if we're not actually generating code
                return gc;
            }

            // Only general "=" comparisons where at least one side is expected to hold many items
            // are rewritten; everything else is returned unchanged.
            if (gc.getOperator() == OperatorSymbol.EQUALS)
            {
                Expression lhs = gc.getLhsExpression();
                Expression rhs = gc.getRhsExpression();

                bool lhsMany = (Cardinality.expectsMany(lhs));
                bool rhsMany = (Cardinality.expectsMany(rhs));

                if (lhsMany || rhsMany)
                {

                    // A map lookup needs codepoint equality, so it is tried only with no collator
                    // or the codepoint collator. The right operand is checked first, and a literal
                    // longer than 8 items is turned into map keys. If makeMapTest returns null,
                    // control falls through to GeneralEqualityEE.
                    if (gc.getStringCollator() == null || gc.getStringCollator() == CodepointCollator.getInstance())
                    {
                        // rewrite A = B, where B is a constant sequence of more than 8 values, as
                        // a lookup in a map whose keys are the values of B

                        if (rhs is Literal && ((Literal)rhs).getGroundedValue().getLength() > 8)
                        {
                            Expression mapTest = makeMapTest(visitor, lhs, (Literal)rhs, contextItemType);
                            if (mapTest != null)
                            {
                                return mapTest;
                            }
                        }
                        else if (lhs is Literal && ((Literal)lhs).getGroundedValue().getLength() > 8)
                        {
                            Expression mapTest = makeMapTest(visitor, rhs, (Literal)lhs, contextItemType);
                            if (mapTest != null)
                            {
                                return mapTest;
                            }
                        }
                    }


                    // Otherwise the comparison is replaced by GeneralEqualityEE, copying its
                    // static context, atomic comparer, comparison cardinality and runtime-check
                    // flag. The early return for GeneralEqualityEE keeps this rewrite from
                    // applying twice.
                    GeneralEqualityEE geq =
                            new GeneralEqualityEE(lhs, gc.getOperator(), rhs);
                    geq.setRetainedStaticContext(gc.getRetainedStaticContext());
                    geq.setAtomicComparer(gc.getAtomicComparer());
                    geq.setComparisonCardinality(gc.getComparisonCardinality());
                    geq.setNeedsRuntimeCheck(gc.needsRuntimeCheck());
                    return geq;
                }
            }
            return gc;
        }

        private Expression makeMapTest(ExpressionVisitor visitor, Expression exp,
                                       Literal literal, ContextItemStaticInfo contextInfo)
        {
            // The XPath version from the static context is passed to both map builders.
            int processorVersion = visitor.getStaticContext().getXPathVersion();

            try
            {
                // check whether the literal contains only string values; if so, we
                // can use a string map, otherwise we must use a general map

                bool allStrings = true;
                MapItem map;
                // The scan stops at the first non-string item. A string map is used only when
                // every item in the literal is a string.
                foreach (Item item in literal.getGroundedValue().asIterable())
                {
                    if (!(item is StringValue))
                    {
                        allStrings = false;
                        break;
                    }
                }

                if (allStrings)
                {
                    StringMapBuilder builder = new StringMapBuilder(processorVersion);
                    // The combiner returns its first argument, so a repeated string in the literal
                    // leaves a single key; every value is TRUE in any case.
                    builder.setCombiner((a, b, c) => a);
                    foreach (Item item in literal.getGroundedValue().asIterable())
                    {
                        builder.put(item.getUnicodeStringValue(), BooleanValue.TRUE);
                    }
                    map = builder.getCompletedMap();
                }
                else
                {
                    GeneralMapBuilder gmbuilder = AbstractFixedMap.getBuilder(processorVersion);
                    foreach (Item item in literal.getGroundedValue().asIterable())
                    {
                        if (item is AtomicValue)
                        {
                            // Any value whose key lookup could disagree with "=" makes the whole
                            // method return null, and the caller then keeps its general
                            // comparison. These are timezone-less calendar values, NaN (a map key
                            // matches NaN, while "=" never does), untypedAtomic, QName-like values
                            // and non-atomic items.
                            if (item is CalendarValue && !((CalendarValue)item).hasTimezone())
                            {
                                return null;
                            }

                            if (((AtomicValue)item).isNaN())
                            {
                                return null;
                            }

                            if (((AtomicValue)item).isUntypedAtomic())
                            {
                                return null;
                            }
                            if (item is QualifiedNameValue)
                            {
                                return null;
                            }
                            gmbuilder.put((AtomicValue)item, BooleanValue.TRUE);
                        }
                        else
                        {
                            return null;
                        }
                    }
                    map = gmbuilder.getCompletedMap();
                }

                TypeHierarchy th = visitor.getConfiguration().getTypeHierarchy();
                SystemFunction f;
                // map:contains is enough when all keys are strings or when exp can never be
                // untypedAtomic. Otherwise map-untyped-contains is used, so that untyped values
                // are matched against keys of other types.
                if (allStrings || th.relationship(exp.getItemType(), BuiltInAtomicType.UNTYPED_ATOMIC) == Affinity.DISJOINT)
                {
                    // we can use map:contains() without any contextual information
                    f = MapFunctionSet.getInstance(31).makeFunction("contains", 2);
                }
                else
                {
                    // untyped atomic comparisons need special handling of the key lookup
                    f = VendorFunctionSetHE.getInstance().makeFunction("map-untyped-contains", 2);
                }
                Expression call;
                // A singleton exp is looked up directly. A sequence becomes exists(exp[lookup(map,
                // .)]), which is true when any item is a key. For example, $codes = ('a', ...,
                // 'j') becomes exists($codes[contains(map, .)]).
                if (exp.getCardinality() == StaticProperty.EXACTLY_ONE)
                {
                    call = f.makeFunctionCall(Literal.makeLiteral(map, exp), exp);
                }
                else
                {
                    Expression fc = f.makeFunctionCall(Literal.makeLiteral(map, exp), new ContextItemExpression());
                    FilterExpression fe = new FilterExpression(exp, fc);
                    call = SystemFunction.makeCall("exists", exp.getRetainedStaticContext(), fe);
                }
                // The new call takes exp's static context and is type-checked and then optimized.
                // Any XPathException on the way makes the method return null, leaving the original
                // comparison in place.
                call.setRetainedStaticContext(exp.getRetainedStaticContext());
                call = call.typeCheck(visitor, contextInfo);
                call = call.optimize(visitor, contextInfo);
                return call;
            }
            catch (XPathException err)
            {
                return null;
            }
        }

        public override Expression optimizeSaxonStreamFunction(ExpressionVisitor visitor, ContextItemStaticInfo cisi, Expression select)
        {
            // A streaming plan from the base class wins. Otherwise this class builds its own plan,
            // which needs multithreading enabled and a path that starts with doc() or document().
            // Each failed condition issues an SXWN9024 warning and returns null.
            Expression exp = base.optimizeSaxonStreamFunction(visitor, cisi, select);
            if (exp != null)
            {
                return exp;
            }

            else if (!config.getBooleanProperty(Feature<bool>.ALLOW_MULTITHREADING))
            {
                streamingNotPossible("Cannot use saxon:stream(): multithreading is not enabled", select, visitor);
                return null;
            }
            else if (!(select is SlashExpression))
            {
                // A DocumentSorter means the path is not known to deliver nodes in document order,
                // which gets its own message.
                if (select is DocumentSorter)
                {
                    streamingNotPossible("Cannot use saxon:stream(): expression is not provably in document order", select, visitor);
                }
                else
                {
                    streamingNotPossible("Cannot use saxon:stream(): not a path expression", select, visitor);
                }
                return null;
            }
            else
            {
                SlashExpression path = (SlashExpression)select;
                Expression start = path.getFirstStep();
                if (!start.isCallOn(typeof(Doc)) && !start.isCallOn(typeof(DocumentFn)))
                {
                    streamingNotPossible("Cannot use saxon:stream(): path must start with call on doc() or document())", select, visitor);
                    return null;
                }
                SystemFunctionCall startFn = (SystemFunctionCall)start;

                Expression remainingSteps = path.getRemainingSteps();
                // The steps after the document call are wrapped in snapshot(), and StreamInstr
                // applies them to each streamed document.
                Expression downPath = SystemFunction.makeCall("snapshot", select.getRetainedStaticContext(), remainingSteps);

                // Schema validation is stripped, no top-level type is required, and an empty
                // accumulator set is supplied, so no accumulators are applied while streaming.
                ISet<Accumulator> accumulatorsToApply = new HashSet<Accumulator>();
                ParseOptions options = config.getParseOptions().withSchemaValidationMode(Validation.STRIP)
                        .withTopLevelType(null)
                        .withApplicableAccumulators(accumulatorsToApply);

                StreamInstr instr = new StreamInstr(
                        new ContextItemExpression(), downPath, options);
                trace("Using streaming for saxon:stream", instr);

                // Iterates over the argument of the doc()/document() call, running StreamInstr
                // once for each item, and optimizes the resulting ForEach.
                return new ForEach(startFn.getArg(0), instr).optimize(visitor, cisi);

            }
        }

        private void streamingNotPossible(string reason, Expression select, ExpressionVisitor visitor)
        {
            // Every streaming refusal is traced and reported as warning SXWN9024 at the select
            // expression's location.
            trace(reason, select);
            visitor.issueWarning(reason, "SXWN9024", select.getLocation());
        }

        public override void makeCopyOperationsExplicit(Expression parent, Operand childOp)
        {
            // Decides whether a child operand must be copied explicitly. A context item expression
            // always is; a non-atomic child with special property 1048576 is too; OnEmptyExpr and
            // OnNonEmptyExpr never are. Function items count as atomic here.
            Expression child = childOp.getChildExpression();
            bool atomic = child.getItemType() is AtomicType || child.getItemType() is FunctionItemType;
            bool requireCopy = child is ContextItemExpression;
            if (!atomic && child.hasSpecialProperty(1048576))
            {
                requireCopy = true;
            }
            if (child is OnEmptyExpr || child is OnNonEmptyExpr)
            {
                requireCopy = false;
            }

            if (requireCopy)
            {
                // The copied child is wrapped in CopyOf with validation PRESERVE and placed back
                // into the operand. The method does not descend further into it.
                CopyOf copy = new CopyOf(child, true, Validation.PRESERVE, null, false);
                childOp.setChildExpression(copy);
            }
            else if (child is SimpleStepExpression)
            {
                return;
            }
            else if (child is Fork)
            {
                return;
            }
            else
            {
                // No copy is needed, so the method recurses into operands whose usage is
                // TRANSMISSION only; simple steps and Fork are left alone.
                foreach (Operand o in child.operands())
                {
                    if (o.getOperandRole().getUsage() == OperandUsage.TRANSMISSION)
                    {
                        makeCopyOperationsExplicit(child, o);
                    }
                }
            }

        }


        public override void checkStreamability(XSLTemplate sourceTemplate, TemplateRule compiledTemplate)
        {
            // Only templates declared streamable are checked. If streaming is disabled in the
            // configuration, that alone is the reason. Otherwise
            // TemplateRuleEE.isActuallyStreamable fills reasons, and the cast assumes an EE
            // template rule.
            if (compiledTemplate.isDeclaredStreamable())
            {
                bool actuallyStreamable;
                IList<string> reasons = new List<string>();
                if (!getConfiguration().isStreamabilityEnabled())
                {
                    reasons.Add("Streaming is disabled for this Saxon Configuration");
                    actuallyStreamable = false;
                }
                else
                {
                    actuallyStreamable = ((TemplateRuleEE)compiledTemplate).isActuallyStreamable(reasons);
                }
                if (!actuallyStreamable)
                {
                    bool fallback = getConfiguration().getBooleanProperty(Feature<bool>.STREAMING_FALLBACK);
                    // Each reason becomes a bulleted line of the message.
                    StringBuilder messageBuilder = new StringBuilder("Template rule is declared streamable but it does not satisfy the streamability rules. ");
                    foreach (string reason in reasons)
                    {
                        messageBuilder.append("\n  * ").append(reason);
                    }
                    // The error is built before the fallback line is appended, so a thrown
                    // XTSE3430 never mentions fallback.
                    XPathException err = new XPathException(messageBuilder.ToString(), "XTSE3430").withLocation(sourceTemplate);
                    // With STREAMING_FALLBACK set, the failure becomes an SXWN9024 warning and the
                    // template is marked non-streamable, so it compiles as an ordinary template.
                    // Without it, the error is thrown.
                    if (fallback)
                    {
                        messageBuilder.append("\n  * Falling back to non-streaming implementation");
                        sourceTemplate.getStaticContext().issueWarning(messageBuilder.ToString(), "SXWN9024", sourceTemplate);
                        compiledTemplate.setDeclaredStreamable(false);
                    }
                    else
                    {
                        throw err;
                    }
                }
            }
        }

        /**
        * Hook to allow a new type of expression to be substituted for a ForExpression
        * if appropriate. This is used, for example, by saxon:stream()
        *
        * @param expr the ForExpression in question
        * @return the replacement, if a replacement has been found, otherwise the original expression
        */

        public override Expression optimizeForExpressionForStreaming(ForExpression expr)
        {
            // A null result from the streamability helper means no mapping form was found, so the
            // for-expression is kept.
            Expression mapping = Streamability.rewriteForExpressionAsMappingExpression(expr);
            if (mapping != null)
            {
                return mapping;
            }
            return expr;
        }

        /**
        * Hook to allow a substitution for a QuantifiedExpression, used by saxon:stream
        *
        * @param expr the original QuantifiedExpression
        * @return the replacement, or null to keep the original unchanged.
        */

        public override Expression optimizeQuantifiedExpressionForStreaming(QuantifiedExpression expr)
        {
            // The helper's null result passes through unchanged.
            return Streamability.rewriteQuantifiedExpressionAsFilterExpression(expr);
        }

        /**
        * Promote a path expression of the form A/(B union C)
        * to (A/B) union (A/C)
        *
        * @param path the path expression to be promoted
        * @return the promoted expression, or the original if it cannot be promoted
        */

        private static Expression promoteUnion(SlashExpression path)
        {
            // The remaining steps are normalized first by recursion, then their top-level union
            // operands are gathered. With fewer than two operands the path is returned as is.
            // Otherwise the first step is put in front of each operand, and later branches get
            // their own copy, so A/(B|C|D) becomes (A/B | A/C) | A/D.
            Expression start = path.getFirstStep();
            Expression remaining = path.getRemainingSteps();
            if (remaining is SlashExpression)
            {
                remaining = promoteUnion((SlashExpression)remaining);
            }
            IList<Expression> unionOperands = new List<Expression>(3);
            gatherUnionOperands(remaining, unionOperands);
            if (unionOperands.Count < 2)
            {
                return path;
            }
            else
            {
                Expression newExp = ExpressionTool.makePathExpression(start, unionOperands[0]);
                for (int i = 1; i < unionOperands.Count; i++)
                {
                    newExp = new VennExpression(
                            newExp,
                            OperatorSymbol.UNION,
                            ExpressionTool.makePathExpression(start.copy(new RebindingMap()), unionOperands[i]));
                }
                return newExp;
            }
        }

        private static void gatherUnionOperands(Expression exp, IList<Expression> list)
        {
            // Nested union operands are flattened from left to right. Any other expression,
            // including intersect and except, is added as a single operand.
            if (exp is VennExpression && ((VennExpression)exp).getOperator() == OperatorSymbol.UNION)
            {
                gatherUnionOperands(((VennExpression)exp).getLhsExpression(), list);
                gatherUnionOperands(((VennExpression)exp).getRhsExpression(), list);
            }
            else
            {
                list.Add(exp);
            }
        }

        /**
        * Try to convert a path expression to an equivalent FilterExpression, in situations
        * where xsl:key can be used. This is possible, for example, with the expression
        * //chapter[@title = 'Introduction'], which can be converted to an expression that is roughly
        * equivalent to key('my-key', 'Introduction')[self::chapter]. To do this, the expression
        * must satisfy the following conditions: (a) there is a final filter predicate, say P,
        * which can be indexed (b) no subsequent (outer) step in the path expression is capable
        * of selecting non-element nodes; (c) there is an earlier step Q/EXP where the base expression (Q, not
        * including a trailing "//" if present) is computable independently of the context node;
        * and (d) the nodes selected by E are all descendants of the nodes selected by Q.
        *
        * @param pathExp the expression to be converted
        * @return the expression after rewriting, or null if no rewrite is possible
        */
        public override Expression convertPathExpressionToKey(SlashExpression pathExp, ExpressionVisitor visitor)
        {
            // Needs option 32. The path is copied first, so any failure leaves the caller's
            // expression untouched, and the copy must be made absolute so that its first step
            // gives the documents to index.
            if (!isOptionSet(32))
            {
                return null;
            }
            TypeHierarchy th = getConfiguration().getTypeHierarchy();
            Expression exp = pathExp.copy(new RebindingMap());
            if (!(exp is SlashExpression))
            {
                return null;
            }
            SlashExpression pathExp2 = ((SlashExpression)exp).tryToMakeAbsolute();
            if (pathExp2 == null)
            {
                return null;
            }
            // The steps after the root must end in a usable filter: a direct filter, with and-ed
            // predicates split, or a nested path whose last predicate can be lifted by
            // convertToFilterExpression.
            Expression select = pathExp2.getRemainingSteps();
            FilterExpression select2 = null;
            if (select is FilterExpression)
            {
                select2 = (FilterExpression)select;
                if (select2.getFilter() is BooleanExpression)
                {
                    // expand and(filter1, filter2)[filter3] to filter1[filter2][filter3]
                    select2 = expandComplexFilter(select2.getSelectExpression(), select2.getFilter());
                }
            }
            else if (select is SlashExpression)
            {
                select2 = convertToFilterExpression((SlashExpression)select, th);
            }
            if (select2 != null)
            {
                return convertFilterExpressionToKey(select2, visitor, pathExp2.getFirstStep());
            }
            return null;
        }

        /**
        * Generate an indexed FilterExpression, either by converting it to a call on the key() function,
        * or by indexing a variable whose value is repeatedly filtered.
        *
        * @param f                  the filter expression to be converted
        * @param visitor            the expression visitor containing details of the static context
        * @param indexFirstOperand  true if the index is to be built on the first operand of the filter comparison
        * @param contextIsDoc       true if the context item is known to be a document node
        * @return the expression after rewriting (or unchanged) as appropriate
        */
        public override Expression tryIndexedFilter(
            FilterExpression f, ExpressionVisitor visitor, bool indexFirstOperand, bool contextIsDoc)
        {
            // Only EE code generation indexes filters. A base that never yields more than one item
            // gains nothing from an index, so f is kept.
            if ("EE".Equals(visitor.getTargetEdition()))
            {
                if (!Cardinality.allowsMany(f.getLhsExpression().getCardinality()))
                {
                    return f;
                }
                // Converting to a key() call is tried first; indexing a variable is the fallback.
                Expression opt = tryToConvertFilterExpressionToKey(f, visitor, contextIsDoc);
                if (opt != null)
                {
                    return opt;
                }

                // Parent pointers in f's subtree are re-established before the variable binding is
                // inspected.
                f.restoreParentPointers();
                if (f.getSelectExpression() is VariableReference && isOptionSet(16))
                {
                    Binding b = ((VariableReference)f.getSelectExpression()).getBinding();
                    // Needs option 16 and a variable reference as the base. A local variable
                    // referenced repeatedly in a loop, or a global variable that is not a
                    // parameter, is marked as indexed and wrapped in IndexedFilterExpression. The
                    // cast assumes the filter is a ComparisonExpression, as the caller's indexing
                    // test guarantees.
                    if ((b is LocalBinding) && (ExpressionTool.isLoopingReference((VariableReference)f.getSelectExpression(), (LocalBinding)b)))
                    {
                        // If the first argument of an indexed filter expression is a variable reference referring to a local variable,
                        // then we know that when this local variable is bound, it will always be to the same document,
                        // so we can set up an index for the document the first time it is accessed, and then retrieve keys
                        // from the index during the subsequent iterations.
                        ((LocalBinding)b).setIndexedVariable();
                        Expression inf = new IndexedFilterExpression(
                                (VariableReference)f.getSelectExpression(),
                                (ComparisonExpression)f.getFilter(),
                                indexFirstOperand
                        );
                        trace("Created indexed filter expression: ", inf);
                        return inf;
                    }
                    else if ((b is GlobalVariable) && !(b is GlobalParam))
                    {
                        // If the expression is a global variable reference, then it will always be calling
                        // the same document, we can set up an index that will be known for the entire execution
                        // of the query or transformation, and retrieve keys from the index on each evaluation.
                        ((GlobalVariable)b).setIndexedVariable();
                        return new IndexedFilterExpression((VariableReference)f.getSelectExpression(), (ComparisonExpression)f.getFilter(), indexFirstOperand);
                    }
                }
            }
            else
            {
                return f;
            }
            return f;
        }

        /**
        * Reorder the filter predicates so that cheap filters are evaluated first, and indexable filters
        * are moved to the start, where they are more likely to be evaluable using an index
        *
        * @param f the FilterExpression that is to be reorder
        * @param visitor the expression visitor
        * @param cisi info about the context item
        *
        * @return the reordered expression
        */
        public override FilterExpression reorderPredicates(FilterExpression f, ExpressionVisitor visitor,
                                              ContextItemStaticInfo cisi)
        {
            // Needs option 65536, and applies only when the base is itself a filter, that is, when
            // there are at least two levels of predicates.
            if (!isOptionSet(65536))
            {
                return f;
            }
            Expression input = f.getBase();
            if (!(input is FilterExpression))
            {
                return f;
            }

            // Collects the and-ed terms of the outer predicate and of each non-positional inner
            // filter. The first positional filter ends the walk and stays inside the base, because
            // moving terms past it would change which positions it sees.
            List<Expression> filters = new List<Expression>();
            addTerms(f.getFilter(), filters);
            // The selection must be repeatable
            while (input is FilterExpression && !((FilterExpression)input).isFilterIsPositional())
            {
                addTerms(((FilterExpression)input).getFilter(), filters);
                input = ((FilterExpression)input).getBase();
            }

            System.Comparison<Expression> cfn = (f0, f1) =>
            {
                if (f0 == f1)
                {
                    return 0;
                }
                // Terms that depend on anything beyond focus, position and last are sorted to the
                // end.
                bool f0dependsOnOthers = (f0.getDependencies() & ~(StaticProperty.DEPENDS_ON_FOCUS
                        | StaticProperty.DEPENDS_ON_POSITION
                        | StaticProperty.DEPENDS_ON_LAST)) != 0;
                bool f1dependsOnOthers = (f1.getDependencies() & ~(StaticProperty.DEPENDS_ON_FOCUS
                        | StaticProperty.DEPENDS_ON_POSITION
                        | StaticProperty.DEPENDS_ON_LAST)) != 0;
                if (f0dependsOnOthers != f1dependsOnOthers)
                {
                    if (f0dependsOnOthers)
                    {
                        return 1;
                    }
                    else
                    {
                        return -1;
                    }
                }
                // Among the rest, indexable comparisons come first, so a later pass can serve them
                // from an index. Ties are broken by estimated cost, cheaper first.
                bool indexable0 = (int)(isIndexableFilter(f0)) != 0;
                bool indexable1 = (int)(isIndexableFilter(f1)) != 0;
                if (indexable0 != indexable1)
                {
                    if (!indexable0)
                    {
                        return 1;
                    }
                    else
                    {
                        return -1;
                    }
                }
                return f0.getCost() < f1.getCost() ? -1 : +1;
            };

            // After sorting, the terms are joined into a left-nested AndExpression and applied as
            // one predicate to the remaining base. For example, a[p1][p2 and p3] becomes a[p1' and
            // p2' and p3'] in sorted order.
            ListUtils.Sort(filters, cfn);
            Expression filter = null;
            foreach (Expression f1 in filters)
            {
                filter = filter == null ? f1 : new AndExpression(filter, f1);
            }

            return new FilterExpression(input, filter);
        }

        private static void addTerms(Expression predicate, IList<Expression> filters)
        {
            // The right side is visited before the left, and each term is inserted at the front,
            // so the list ends in source order. For x[p1][p2], the outer p2 is added first and the
            // inner p1 is then inserted before it, giving [p1, p2].
            if (predicate is AndExpression)
            {
                addTerms(((AndExpression)predicate).getRhsExpression(), filters);
                addTerms(((AndExpression)predicate).getLhsExpression(), filters);
            }
            else
            {
                filters.Insert(0, predicate);
            }
        }

        private Expression tryToConvertFilterExpressionToKey(FilterExpression f, ExpressionVisitor visitor, bool contextIsDoc)
        {
            // Normalizes the base of the filter. A path stops the loop. An axis step is prefixed
            // with a root when the context is known to be a document node. A let-bound variable is
            // replaced by a copy of its bound expression. Any other binding gives up. A
            // DocumentSorter is unwrapped. Anything else ends the loop as it stands.
            Expression sel = f.getSelectExpression();
            TypeHierarchy th = null;
            while (true)
            {
                if (sel is SlashExpression)
                {
                    th = getConfiguration().getTypeHierarchy();
                    break;
                }
                else if (sel is AxisExpression)
                {
                    if (contextIsDoc)
                    {
                        // we know the context node is a document node
                        sel = new SlashExpression(new RootExpression(), sel);
                        ExpressionTool.copyLocationInfo(f, sel);
                    }
                    th = getConfiguration().getTypeHierarchy();
                    break;
                }
                else if (sel is VariableReference)
                {
                    Binding binding = ((VariableReference)sel).getBinding();
                    if (binding is LetExpression)
                    {
                        sel = ((LetExpression)binding).getSequence().copy(new RebindingMap());
                    }
                    else
                    {
                        return null;
                    }
                }
                else if (sel is DocumentSorter)
                {
                    sel = ((DocumentSorter)sel).getBaseExpression();
                }
                else
                {
                    break;
                }
            }

            if (sel is FilterExpression)
            {
                // support for //category[vocab/word][.='Adjective']
                FilterExpression ff = (FilterExpression)sel;
                // An inner non-positional, non-indexable predicate changes places with the outer
                // one: base[indexable][other] is rebuilt from copies sharing one RebindingMap, and
                // the attempt is repeated. For //category[vocab/word][.='Adjective'], the rebuilt
                // form is //category[.='Adjective'][vocab/word].
                if (!ff.isFilterIsPositional() && isIndexableFilter(ff.getFilter()) == 0)
                {
                    Expression exp0 = ff.getSelectExpression();
                    Expression pred = ff.getFilter();
                    RebindingMap map = new RebindingMap();
                    FilterExpression pathFilter = new FilterExpression(new FilterExpression(exp0.copy(map), f.getFilter().copy(map)), pred);
                    return tryToConvertFilterExpressionToKey(pathFilter, visitor, contextIsDoc);
                }
                else
                {
                    return null;
                }
            }
            else if (sel is SlashExpression)
            {
                // Handle an absolute path whose first step selects document nodes, as in
                // doc('abc.xml')//item[@ref = 'x'].

                SlashExpression se2 = ((SlashExpression)sel).tryToMakeAbsolute();
                // The path must become absolute, and its first step must produce document nodes,
                // because those are the documents whose keys are looked up.
                if (se2 == null)
                {
                    return null;
                }
                Expression start = se2.getFirstStep();
                if (!th.isSubType(start.getItemType(), NodeKindType.DOCUMENT))
                {
                    return null;
                }
                return convertFilterExpressionToKey(f, visitor, start);
            }
            return null;
        }

        private Expression convertFilterExpressionToKey(
            FilterExpression f, ExpressionVisitor visitor, Expression doc)
        {
            // Needs option 32. And-ed predicates are first split into nested filters, so that only
            // the innermost single comparison is tested for indexability.
            if (!isOptionSet(32))
            {
                return null;
            }
            if (f.getFilter() is BooleanExpression)
            {
                // expand and(filter1, filter2)[filter3] to filter1[filter2][filter3]
                f = expandComplexFilter(f.getSelectExpression(), f.getFilter());
            }
            TypeHierarchy th = getConfiguration().getTypeHierarchy();
            RetainedStaticContext rsc = f.getRetainedStaticContext();

            // Step 1: determine if the filter is indexable, and on which side (LHS or RHS) the index lookup should happen

            int indexable = isIndexableFilter(f.getFilter());

            // A positional filter cannot be indexed. A non-indexable but non-positional one gets a
            // second chance through an inner predicate.
            if (indexable == 0)
            {
                if (f.isPositional(th))
                {
                    return null;
                }
                // Also look for a filter in the selection condition of the outer filter
                return tryConvertingInnerPredicate(f, visitor, doc);
            }
            // +1 from isIndexableFilter means the node-dependent side, which becomes the key, is
            // on the left; -1 means it is on the right.
            bool indexWhenLHSIsKeyValue = indexable > 0;
            Expression k = f.getSelectExpression().copy(new RebindingMap());

            // A selection with any dependency bit outside mask -3091 is not used as a key pattern;
            // the inner-predicate route is tried instead.
            if ((k.getDependencies() & -3091) != 0)
            {
                return tryConvertingInnerPredicate(f, visitor, doc);
            }

            if (k is SlashExpression && !(doc is RootExpression) && (doc.getDependencies() & StaticProperty.DEPENDS_ON_FOCUS) != 0)
            {

                // prefix "/" to the path expression if the documents supplied to key() are known to be document
                // nodes and the context document is not.

                k = new SlashExpression(new RootExpression(), k);
            }

            // The comparison is copied so that splitting it into key and value sides leaves the
            // original filter unchanged.
            ComparisonExpression comp = (ComparisonExpression)f.getFilter().copy(new RebindingMap());
            Expression keyExpression = indexWhenLHSIsKeyValue ? comp.getLhsExpression() : comp.getRhsExpression();
            Expression valueExpression = indexWhenLHSIsKeyValue ? comp.getRhsExpression() : comp.getLhsExpression();

            // The key side may carry no dependency bit outside mask -3075; otherwise no key is
            // built.
            if ((keyExpression.getDependencies() & -3075) != 0)
            {
                return null;
            }

            // Step 2: search for a suitable index definition

            int spec = k.getSpecialProperties();
            // The selection must have both special properties 8388608 and 16777216. Without
            // property 131072 it is wrapped in a DocumentSorter before it becomes the key's match
            // pattern.
            if ((spec & 8388608) == 0 || (spec & 16777216) == 0)
            {
                return null;
            }

            if ((spec & 131072) == 0)
            {
                DocumentSorter sorter = new DocumentSorter(k);
                ExpressionTool.copyLocationInfo(k, sorter);
                k = sorter;
            }
            NodeSetPattern pattern = new NodeSetPattern(k);

            // A key side that is not of plain type, such as nodes, is atomized. A failure while
            // building the atomizer abandons the rewrite.
            ItemType keyType = keyExpression.getItemType();
            if (!keyType.isPlainType())
            {
                try
                {
                    keyExpression = Atomizer.makeAtomizer(keyExpression, null).simplify();
                }
                catch (XPathException e)
                {
                    return null;
                }
                ExpressionTool.copyLocationInfo(f, keyExpression);
                keyType = keyExpression.getItemType();
            }

            bool convertUntypedToOther = comp.convertsUntypedToOther();

            // When the comparison converts untypedAtomic to the other operand's type, the key and
            // value sides are given converters under the conditions tested below, with numeric
            // targets widened to xs:double. This keeps index entries and lookup values comparable.
            if (convertUntypedToOther)
            {

                ItemType otherType = valueExpression.getItemType().getAtomizedItemType();

                if (!(keyType.Equals(BuiltInAtomicType.ANY_ATOMIC) && otherType.Equals(BuiltInAtomicType.ANY_ATOMIC)))
                {
                    if ((keyType.Equals(BuiltInAtomicType.ANY_ATOMIC) ||
                            keyType.Equals(BuiltInAtomicType.UNTYPED_ATOMIC)) &&
                            !otherType.Equals(BuiltInAtomicType.UNTYPED_ATOMIC) &&
                            !th.isSubType(otherType, BuiltInAtomicType.STRING) &&
                            !th.isSubType(otherType, BuiltInAtomicType.ANY_ATOMIC))
                    {
                        AtomicType req = (AtomicType)otherType;
                        if (NumericType.isNumericType(req))
                        {
                            req = BuiltInAtomicType.DOUBLE;
                        }
                        keyExpression = new AtomicSequenceConverter(keyExpression, req);
                        ((AtomicSequenceConverter)keyExpression).allocateConverterStatically(config, false);
                    }
                    else if (otherType.Equals(BuiltInAtomicType.ANY_ATOMIC) ||
                            otherType.Equals(BuiltInAtomicType.UNTYPED_ATOMIC))
                    {
                        if (!keyType.Equals(BuiltInAtomicType.UNTYPED_ATOMIC) &&
                                !th.isSubType(keyType, BuiltInAtomicType.STRING) &&
                                !th.isSubType(otherType, BuiltInAtomicType.ANY_ATOMIC))
                        {
                            // it's possible that the other operand is untypedAtomic, and needs converting to double
                            AtomicType req = (AtomicType)otherType;
                            if (NumericType.isNumericType(req))
                            {
                                req = BuiltInAtomicType.DOUBLE;
                            }
                            valueExpression = new AtomicSequenceConverter(valueExpression, req);
                            ((AtomicSequenceConverter)valueExpression).allocateConverterStatically(config, false);
                        }
                    }
                }
            }

            // The default collation is used both to match an existing key definition and to build
            // a new one.
            StaticContext env = visitor.getStaticContext();
            string defaultCollationName = env.getDefaultCollationName();

            KeyManager km = env.getKeyManager();
            KeyDefinitionSet keySet;
            StructuredQName keyName;
            // Locking the KeyManager makes find-then-add one step, so a lookup and a creation from
            // another thread cannot interleave.
            lock (km)
            {
                keySet = km.findKeyDefinition(pattern, keyExpression, defaultCollationName);
                if (keySet == null)
                {
                    Configuration config = getConfiguration();
                    // A fresh slot manager is filled first by the pattern's selection, starting at
                    // slot 0, and then by the key expression, which continues after it. The
                    // manager becomes the key definition's stack frame map.
                    SlotManager map = config.makeSlotManager();
                    int nslots = ExpressionTool.allocateSlots(pattern.getSelectionExpression(), 0, map);
                    ExpressionTool.allocateSlots(keyExpression, nslots, map);
                    StringCollator defaultCollation;
                    try
                    {
                        defaultCollation = config.getCollation(defaultCollationName);
                    }
                    catch (XPathException e)
                    {
                        return null;
                    }

                    // Generated names use the count of existing definitions: with 3 already
                    // defined, the new key is saxon:kk103.
                    keyName = new StructuredQName("saxon", NamespaceUri.SAXON, "kk" + (100 + km.getNumberOfKeyDefinitions()));
                    KeyDefinition d = new KeyDefinition(new SymbolicName(169, keyName), pattern, keyExpression, defaultCollationName, defaultCollation);
                    d.setPackageData(f.getPackageData());
                    d.setIndexedItemType((BuiltInAtomicType)keyType.getPrimitiveItemType());
                    d.setConvertUntypedToOther(convertUntypedToOther);
                    d.setStackFrameMap(map);
                    // A value comparison (eq) makes the key compare strictly.
                    if (f.getFilter() is ValueComparison)
                    {
                        d.setStrictComparison(true);
                    }

                    try
                    {
                        km.addKeyDefinition(keyName, d, true, getConfiguration());
                    }
                    catch (XPathException err)
                    {
                        // A failure to add a key definition that was just created is treated as
                        // impossible and rethrown as an AssertionError.
                        throw new AssertionError(err);  // shouldn't happen
                    }
                    keySet = km.getKeyDefinitionSet(keyName);
                }
                else
                {
                    keyName = keySet.getKeyName();
                }
            }
            Expression result;
            // When doc is not exactly one node, a ForExpression binds each document in turn to a
            // generated variable and calls key() for each. The documents are sorted into document
            // order first unless they have special property 131072. A single document gets one
            // direct key() call.
            if (doc.getCardinality() != StaticProperty.EXACTLY_ONE)
            {
                ForExpression tester = new ForExpression();
                tester.setRequiredType(SequenceType.makeSequenceType(doc.getItemType(), doc.getCardinality()));
                tester.setVariableQName(new StructuredQName("vv", NamespaceUri.SAXON_GENERATED_VARIABLE, "dd" + tester.GetHashCode()));
                Expression docp = doc;
                if (!docp.hasSpecialProperty(131072))
                {
                    docp = new DocumentSorter(docp);
                }
                tester.setSequence(docp);
                LocalVariableReference vr = new LocalVariableReference(tester);
                result = KeyFn.internalKeyCall(km, keySet, keyName.getEQName(), valueExpression, vr, rsc);
                tester.setAction(result);
                result = tester;
            }
            else
            {
                result = KeyFn.internalKeyCall(km, keySet, keyName.getEQName(), valueExpression, doc, rsc);
            }

            ExpressionTool.copyLocationInfo(f, result);
            trace("Replaced filter expression with call to key function: ", result);
            return result;
        }

        /**
        * Look for cases where a predicate of the form e[p1][p2] in a path expression can be converted into
        * a key lookup.
        *
        * @param f                  the outer predicate expression
        * @param visitor            the expression visitor
        * @param doc                the expression that returns the document(s) against which the key is to be looked up.
        * @return a call on key(), if indexing can be achieved, otherwise null
        */

        private Expression tryConvertingInnerPredicate(FilterExpression f, ExpressionVisitor visitor, Expression doc)
        {
            // Handles A[B][P]. The inner A[B] is converted through convertFilterExpressionToKey,
            // and P is reapplied as a filter on the key() result. The two methods recurse into
            // each other until the base is no longer a filter.
            Expression sel = f.getSelectExpression();
            if (sel is FilterExpression)
            {
                Expression predicate = f.getFilter();
                Expression keyExp = convertFilterExpressionToKey((FilterExpression)sel, visitor, doc);
                if (keyExp != null)
                {
                    // the expression f has the form A[B][P], where A[B] has been converted to an indexed lookup
                    Expression p = new FilterExpression(keyExp, predicate);
                    ExpressionTool.copyLocationInfo(f, p);
                    return p;
                }
            }
            return null;
        }

        public override FilterExpression convertToFilterExpression(SlashExpression pathExp, TypeHierarchy th)
        {
            // Flattens a/b/c... into its steps until the last one. Only a final non-positional
            // filter can be lifted: a/b/c[p] becomes (a/b/c)[p], rebuilt from right to left.
            Expression first = pathExp.getFirstStep();
            Expression remainingSteps = pathExp.getRemainingSteps();
            IList<Expression> steps = new List<Expression>(3);
            steps.Add(first);
            while (remainingSteps is SlashExpression)
            {
                first = ((SlashExpression)remainingSteps).getFirstStep();
                steps.Add(first);
                remainingSteps = ((SlashExpression)remainingSteps).getRemainingSteps();
            }
            if (remainingSteps is FilterExpression && !((FilterExpression)remainingSteps).isPositional(th))
            {
                Expression filter = ((FilterExpression)remainingSteps).getFilter();
                Expression select = ((FilterExpression)remainingSteps).getSelectExpression();
                bool selectIsFilter = select is FilterExpression;
                for (int i = steps.Count - 1; i >= 0; i--)
                {
                    select = ExpressionTool.makePathExpression(steps[i], select);
                    ExpressionTool.copyLocationInfo(pathExp, select);
                }
                // When the filter's base was itself a filter, the rebuilt path is converted again,
                // so a/b/c[p][q] becomes ((a/b/c)[p])[q].
                if (select is SlashExpression && selectIsFilter)
                {
                    FilterExpression newSelect = convertToFilterExpression((SlashExpression)select, th);
                    if (newSelect != null)
                    {
                        select = newSelect;
                    }
                }
                // Null is returned below when the last step is not a suitable filter.
                if (filter is BooleanExpression)
                {
                    // expand and(filter1, filter2)[filter3] to filter1[filter2][filter3]
                    return expandComplexFilter(select, filter);
                }
                else
                {
                    FilterExpression result = new FilterExpression(select, filter);
                    ExpressionTool.copyLocationInfo(pathExp, result);
                    trace("Moved predicate to outer level of path expression: ", result);
                    return result;
                }
            }
            return null;
        }

        private FilterExpression expandComplexFilter(Expression bas, Expression predicate)
        {
            // Each and-ed term becomes its own nested filter in list order, giving base[t1][t2]...
            // The final cast assumes at least one term was found.
            IList<Expression> terms = new List<Expression>(4);
            BooleanExpression.listAndComponents(predicate, terms);
            foreach (Expression term in terms)
            {
                FilterExpression f = new FilterExpression(bas, term);
                ExpressionTool.copyLocationInfo(bas, f);
                bas = f;
            }
            trace("Split composite predicate into multiple predicates: ", bas);
            return (FilterExpression)bas;
        }

        /**
        * Determine whether a particular filter is indexable. Indexable expressions are of the
        * form X[a=b], where either a or b is an expression dependent on the focus.
        * This method returns +1 if the condition is indexable, with the node to be indexed
        * on the left hand side of the comparison, and the value to look up on the right hand side,
        * or -1 if the condition is indexable with the two sides reversed.
        *
        * @param filter the filter to be examined
        * @return +1 if the filter is indexable and the indexable node is on the left, -1 if it is
        *         indexable with the indexable node on the right, 0 if it is not indexable.
        */
        public override int isIndexableFilter(Expression filter)
        {
            // Only comparisons whose singleton operator is eq qualify, which covers both "=" and
            // "eq". The sign of the result names the side to index.
            if (filter is ComparisonExpression &&
                    ((ComparisonExpression)filter).getSingletonOperator() == OperatorSymbol.FEQ)
            {
                return isIndexableComparison((ComparisonExpression)filter);
            }
            else
            {
                // Don't look for compound expressions such as A and B; these will be collapsed when the filter is moved.
                return 0;
            }
        }

        private static int isIndexableComparison(ComparisonExpression filter)
        {
            // 1.0-style general comparisons, and value comparisons that are true for an empty
            // operand, are never indexed.
            if (filter is GeneralComparison10)
            {
                return 0;
            }
            if (filter is ValueComparison)
            {
                BooleanValue resultWhenEmpty = ((ValueComparison)filter).getResultWhenEmpty();
                if (resultWhenEmpty != null && resultWhenEmpty.getBooleanValue())
                {
                    return 0;
                }
            }
            Expression lhs = filter.getLhsExpression();
            Expression rhs = filter.getRhsExpression();
            // Exactly one side may depend on the focus, and that side must not have dependency bit
            // 128. For example, @code = $x gives +1, $x = @code gives -1, and @a = @b gives 0.
            bool lhsdf = ExpressionTool.dependsOnFocus(lhs);
            bool lhspf = (lhs.getDependencies() & 128) != 0;
            bool rhsdf = ExpressionTool.dependsOnFocus(rhs);
            bool rhspf = (rhs.getDependencies() & 128) != 0;
            if (lhsdf && !rhsdf && !lhspf)
            {
                return +1;
            }
            else if (rhsdf && !lhsdf && !rhspf)
            {
                return -1;
            }
            return 0;
        }

        public override GroundedValue makeIndexedValue(SequenceIterator iter)
        {
            // Wraps the iterator's items in a SearchableValue.
            return SearchableValue.makeSearchableValue(iter);
        }

        public override void optimizeNodeSetPattern(NodeSetPattern pattern)
        {
            // A node-set pattern whose selection is a reference to a global variable marks that
            // variable as indexed; any other selection is left alone.
            Expression exp = pattern.getSelectionExpression();
            if (exp is GlobalVariableReference)
            {
                Binding b = ((GlobalVariableReference)exp).getBinding();
                if (b is GlobalVariable)
                {
                    ((GlobalVariable)b).setIndexedVariable();
                }
            }
        }

        /**
        * Allow expressions to be replaced by streamed versions when appropriate
        *
        * @param exp the expression to be prepared
        */

        public override void prepareForStreaming(Expression exp)
        {
            // Calls prepareForStreaming on each node of the tree; the object argument is ignored
            // by the callback.
            ExpressionTool.processExpressionTree(exp, new object(), (expr, obj) =>
            {
                expr.prepareForStreaming();
                return false;
            });
        }

        /**
        * Evaluate an argument of a streaming function: grounded arguments are evaluated eagerly,
        * other streaming arguments yield an empty sequence
        *
        * @param expr    the expression to be evaluated
        * @param context the dynamic evaluation context
        * @return the value of the argument
        * @throws XPathException if a dynamic error occurs
        */

        public override Sequence evaluateStreamingArgument(Expression expr, XPathContext context)
        {
            // Posture and sweep are known only for streaming expressions; anything else is
            // evaluated by the base class.
            PostureAndSweep postureAndSweep = Streamability.getPostureAndSweepIfKnown(expr);
            if (postureAndSweep == null)
            {
                // the argument isn't a streaming expression
                return base.evaluateStreamingArgument(expr, context);
            }
            else if (postureAndSweep.getPosture() == Posture.GROUNDED)
            {
                return ExpressionTool.eagerEvaluate(expr, context);
            }
            else
            {
                return EmptySequence.INSTANCE;
            }
        }

        public override Expression makeConditionalDocumentSorter(DocumentSorter sorter, SlashExpression path)
        {
            Expression first = path.getFirstStep();
            Expression inner = first;
            // An ItemChecker that tests node types is looked through, so that the cardinality of
            // the underlying first step is used.
            if (first is ItemChecker && ((ItemChecker)first).getRequiredType() is NodeTest)
            {
                inner = ((ItemChecker)first).getBaseExpression();
            }
            int rest = path.getRemainingSteps().getSpecialProperties();
            // A first step of at most one item, followed by steps carrying property 131072, needs
            // no sort at all.
            if (!Cardinality.allowsMany(inner.getCardinality()) && (rest & 131072) != 0)
            {
                // result is always in document order and non-overlapping
                return path;
            }
            // For a variable reference the sort is made conditional: ConditionalSorter sorts only
            // when the variable holds at least two items, checked by whether anything exists from
            // position 2 on. For example, $n/x with a single node in $n skips sorting.
            if (inner is VariableReference && (rest & 131072) != 0)
            {
                Expression tail = new TailExpression(first.copy(new RebindingMap()), 2);
                return new ConditionalSorter(SystemFunction.makeCall(
                    "exists", sorter.getRetainedStaticContext(), tail), sorter);
            }
            return sorter;
        }

        /**
        * Try to in-line a function call for better performance
        *
        * @param functionCall    the UserFunctionCall to be inlined.
        * @param visitor         the visitor that performed the static analysis of the query or stylesheet
        * @param contextItemType information about the context item
        * @return the original Expression, or a substitute Expression
        */

        public override Expression tryInlineFunctionCall(UserFunctionCall functionCall,
                ExpressionVisitor visitor, ContextItemStaticInfo contextItemType)
        {
            // Needs option 8. A call already being inlined is returned at once, so that recursive
            // inlining cannot begin again inside its own body.
            if (!isOptionSet(8))
            {
                return functionCall;
            }
            if (functionCall.isBeingInlined())
            {
                return functionCall;
            }
            UserFunction function = functionCall.getFunction();
            Optional<bool> isInlineable = function.isInlineable();
            bool inline;
            // Functions with declared streamability are never inlined. Otherwise the decision is
            // computed once and cached on the function with setInlineable.
            if (function.getDeclaredStreamability() != FunctionStreamability.UNCLASSIFIED)
            {
                // we don't want to inline streaming functions: it messes up the streamability analysis
                inline = false;
            }
            else if (!isInlineable.isPresent())
            {
                // A function without a body yet cannot be judged; the call is kept and nothing is
                // cached.
                if (function.getBody() == null)
                {
                    return functionCall;
                }
                IList<UserFunction> calledFunctions = new List<UserFunction>(10);

                ExpressionTool.gatherCalledFunctions(function.getBody(), calledFunctions);
                int threshold = config.getConfigurationProperty<int>(Feature<int>.THRESHOLD_FOR_FUNCTION_INLINING);
                // A body is inlined only if it calls no user functions, does not change the XSLT
                // context, is no larger than the configured threshold, is not a memo function,
                // does not depend on the focus, and belongs to the caller's package.
                inline = calledFunctions.Count == 0 &&
                        !ExpressionTool.changesXsltContext(function.getBody()) &&
                        ExpressionTool.expressionSize(function.getBody()) <= threshold &&
                        !function.isMemoFunction() &&
                        !ExpressionTool.dependsOnFocus(function.getBody()) &&
                        functionCall.getRetainedStaticContext().getPackageData() == function.getPackageData();
                function.setInlineable(inline);
            }
            else
            {
                inline = isInlineable.get();
            }

            // If the function takes optional arguments, we do inlining only if there are no
            // unsupplied optional arguments
            if (inline && function.getNumberOfParameters() > function.getMinimumArity())
            {
                // Whenever the function declares more parameters than its minimum arity, it is not
                // inlined.
                inline = false;
            }

            if (inline)
            {
                // The call is flagged as being inlined while its body is processed, and the
                // visitor's inlining state is saved so that the finally block can restore it.
                functionCall.setBeingInlined(true);
                function.markAsInlined();
                bool inliningState = visitor.isInliningFunctions();
                visitor.setInliningFunctions(true);
                Expression bodyCopy = function.getBody().copy(new RebindingMap());
                bodyCopy.setRetainedStaticContext(function.getRetainedStaticContext());

                UserFunctionParameter[] parameters = function.getParameterDefinitions();
                // Parameters are wrapped from last to first, so the first parameter's let ends up
                // outermost: f(a, b) with body B becomes let $p1 := a return let $p2 := b return
                // B. Each argument is copied, and references in the body are rebound to the new
                // let.
                for (int p = parameters.Length - 1; p >= 0; p--)
                {
                    UserFunctionParameter param = parameters[p];
                    LetExpression let = new LetExpression();
                    let.setRequiredType(param.getRequiredType());
                    let.setVariableQName(param.getVariableQName());
                    let.setSequence(functionCall.getArg(p).copy(new RebindingMap()));
                    let.setAction(bodyCopy);
                    let.setRetainedStaticContext(function.getRetainedStaticContext());
                    ExpressionTool.rebindVariableReferences(bodyCopy, param, let);
                    bodyCopy = let;
                }

                try
                {
                    StructuredQName name = function.getFunctionName();
                    trace("Moved function " + (name == null ? "(anonymous)" : name.getDisplayName()) + " inline: ", bodyCopy);
                    // The inlined body is simplified, type-checked with warnings suppressed, and
                    // optimized as a component body. It gets static property 8388608 unless the
                    // function's determinism is PROACTIVE.
                    bodyCopy = bodyCopy.simplify();
                    bool suppressWarnings = visitor.isSuppressWarnings();
                    visitor.setSuppressWarnings(true);
                    bodyCopy = bodyCopy.typeCheck(visitor, contextItemType);
                    bodyCopy = ExpressionTool.optimizeComponentBody(bodyCopy, null, visitor, contextItemType, true);
                    if (function.getDeterminism() != UserFunction.Determinism.PROACTIVE)
                    {
                        bodyCopy.setStaticProperty(8388608);
                    }
                    visitor.setSuppressWarnings(suppressWarnings);
                    functionCall.setBeingInlined(false);
                    return bodyCopy;
                }
                catch (XPathException err)
                {
                    // A compile error while processing the copy keeps the original call.
                    return functionCall;
                }
                finally
                {
                    visitor.setInliningFunctions(inliningState);
                }
            }
            return functionCall;
        }

        public override Expression trySwitch(Choose choose, ExpressionVisitor visitor)
        {
            // Needs EE code generation, option 512, and at least four branches.
            if (!"EE".Equals(visitor.getTargetEdition()))
            {
                return choose;
            }
            if (!isOptionSet(512))
            {
                return choose;
            }
            if (choose.size() < 4)
            {
                return choose;
            }
            SwitchExpression.SwitchCaseInfo info = new SwitchExpression.SwitchCaseInfo();
            info.commonlhs = null;
            info.commontype = null;
            // The default collation of the choose is resolved once. An unknown collation leaves
            // the choose unchanged, and every condition must use the same collation.
            info.index = new Dictionary<AtomicMatchKey, Expression>(choose.size());

            string collationName = choose.getRetainedStaticContext().getDefaultCollationName();
            try
            {
                info.collation = getConfiguration().getCollation(collationName);
            }
            catch (XPathException err)
            {
                return choose;
            }

            // The action defaults to an empty sequence. Only a last branch whose condition is
            // statically true, such as xsl:otherwise, supplies a real default action.
            info.defaultAction = Literal.makeEmptySequence();

            int n = choose.size();
            for (int i = 0; i < n; i++)
            {
                Expression condition = choose.getCondition(i);
                if (i == n - 1 && Literal.hasEffectiveBooleanValue(condition, true))
                {
                    info.defaultAction = choose.getAction(i);
                }
                else
                {
                    if (!collationName.Equals(condition.getRetainedStaticContext().getDefaultCollationName()))
                    {
                        return choose;
                    }
                    if (!processSwitchCondition(condition, choose.getAction(i), info))
                    {
                        return choose;
                    }
                }
            }

            // When makeIndex reports failure the method returns null; otherwise a SwitchExpression
            // replaces the choose.
            if (!info.makeIndex())
            {
                return null;
            }
            return new SwitchExpression(info);
        }

        /**
        * Determine whether a condition used in an xsl:when clause has one of the forms
        * <ul>
        * <li>A eq 'B'</li>
        * <li>E1 or E2 or ... (as a nested expression)</li>
        * </ul>
        * Returns true only for atomic literal comparands that are not calendar values.
        *
        * @param condition       the xsl:when condition expression
        * @param action          the xsl:when action expression
        * @param switchCaseInfo a SwitchCaseInfo object to hold information to be passed to the SwitchExpression
        * @return true if the condition is suitable for optimization by the switch algorithm
        */
        private bool processSwitchCondition(
                Expression condition,
                Expression action,
                SwitchExpression.SwitchCaseInfo switchCaseInfo)
        {
            // An or-condition is split, and both halves share the same action, so $x eq 'a' or $x
            // eq 'b' records two values for one action.
            if (condition is OrExpression)
            {
                return processSwitchCondition(((OrExpression)condition).getLhsExpression(), action, switchCaseInfo) &&
                    processSwitchCondition(((OrExpression)condition).getRhsExpression(), action, switchCaseInfo);
            }
            // Only value comparisons with an eq singleton operator and an atomic literal on the
            // right qualify; general comparisons are refused.
            if (!(condition is ComparisonExpression))
            {
                return false;
            }
            if (condition is GeneralComparison)
            {
                return false;
            }
            if (((ComparisonExpression)condition).getSingletonOperator() != OperatorSymbol.FEQ)
            {
                return false;
            }
            Expression lhs = ((ComparisonExpression)condition).getLhsExpression();
            Expression rhs = ((ComparisonExpression)condition).getRhsExpression();
            if (!Literal.isAtomic(rhs))
            {
                return false;
            }
            // When the comparison would convert untypedAtomic, the left side is wrapped in a
            // converter to xs:double, so the switch compares numbers just as the comparison would.
            if (((ComparisonExpression)condition).getAtomicComparer() is UntypedNumericComparer ||
                    (condition is ValueComparison && ((ValueComparison)condition).convertsUntypedToOther()))
            {
                // Convert untyped atomic values to double

                UntypedSequenceConverter usc = new UntypedSequenceConverter(lhs.copy(new RebindingMap()), BuiltInAtomicType.DOUBLE);
                Converter converter = usc.allocateConverter(getConfiguration(), true);
                usc.setConverter(converter);
                lhs = usc;
            }
            // The first condition fixes the common left side and the literal's primitive type,
            // which must be ordered. Every later condition must have an equal left side (isEqual)
            // and the same primitive type.
            if (switchCaseInfo.commonlhs == null)
            {
                // this is the first condition found
                switchCaseInfo.commonlhs = lhs;
                switchCaseInfo.commontype = (BuiltInAtomicType)rhs.getItemType().getPrimitiveItemType();
                if (!switchCaseInfo.commontype.isOrdered(false))
                {
                    return false;
                }
            }
            else
            {
                // we have already found a condition
                if (!switchCaseInfo.commonlhs.isEqual(lhs))
                {
                    return false;
                }
                if (!switchCaseInfo.commontype.Equals(rhs.getItemType().getPrimitiveItemType()))
                {
                    return false;
                }
            }

            // calendar values are not handled by the switch

            AtomicValue comparand = (AtomicValue)((Literal)rhs).getGroundedValue();
            if (comparand is CalendarValue)
            {
                return false;
            }
            switchCaseInfo.values.Add(comparand);
            switchCaseInfo.actions.Add(action);
            return true;
        }

        public int gatherOrExpressions(int commonParts, ExpressionVisitor visitor, 
            ContextItemStaticInfo contextItemType, Dictionary<Expression, IList<Expression>> map, 
            IList<Expression> otherExps, Expression expr)
        {
            // Walks the or-tree from left to right. Returns the running count of equality
            // comparisons whose left operand matched an earlier one.
            if (expr is OrExpression)
            {
                OrExpression or = (OrExpression)expr;
                commonParts = gatherOrExpressions(commonParts, visitor, contextItemType, map, otherExps, or.getLhsExpression());
                commonParts = gatherOrExpressions(commonParts, visitor, contextItemType, map, otherExps, or.getRhsExpression());
                return commonParts;
            }
            // A 1.0 comparison keeps its own rules, so it is not gathered into a 2.0 one.
            if (expr is ComparisonExpression && !(expr is GeneralComparison10))
            {
                ComparisonExpression ce = (ComparisonExpression)expr;
                OperatorSymbol operator1;
                // The operator comes from a binary expression or from a constant comparison; any
                // other comparison form goes to otherExps.
                if (ce is BinaryExpression)
                {
                    operator1 = ((BinaryExpression)expr).getOperator();
                }
                else if (ce is CompareToConstant)
                {
                    operator1 = ((CompareToConstant)expr).getSingletonOperator();
                }
                else
                {
                    otherExps.Add(expr);
                    return commonParts;
                }

                Expression left = ce.getLhsExpression();
                Expression right = ce.getRhsExpression();

                // Without untyped conversion, a comparison where one side may be untypedAtomic
                // while the other is not wholly string-like goes to otherExps and is not merged.
                if (!ce.convertsUntypedToOther())
                {
                    if (left.getItemType().getUType().overlaps(UType.UNTYPED_ATOMIC) &&
                            !UType.STRING_LIKE.subsumes(right.getItemType().getUType()) ||
                        right.getItemType().getUType().overlaps(UType.UNTYPED_ATOMIC) &&
                            !UType.STRING_LIKE.subsumes(left.getItemType().getUType()))
                    {
                        otherExps.Add(expr);
                        return commonParts;
                    }
                }

                // Only eq and = are grouped; every other operator falls through to otherExps.
                if (operator1 == OperatorSymbol.FEQ || operator1 == OperatorSymbol.EQUALS)
                {

                    TypeHierarchy th = getConfiguration().getTypeHierarchy();

                    commonParts = comparisonExprFixup(commonParts, map, otherExps, th, expr, left, right);
                    return commonParts;
                }
            }
            otherExps.Add(expr);
            return commonParts;
        }

        public override Expression tryGeneralComparison(ExpressionVisitor visitor,
                ContextItemStaticInfo contextItemType, OrExpression orExpr)
        {
            // Fewer than two shared left operands bring no gain, so the or-expression is kept. For
            // example, $x = 'a' or $x = 'b' or $x = 'c' counts 2 and becomes $x = ('a', 'b', 'c').
            int commonParts = 0;

            // Grouping is keyed on the left operands as dictionary keys, so whether two operands
            // match depends on Expression's Equals and GetHashCode.
            Dictionary<Expression, IList<Expression>> map = new Dictionary<Expression, IList<Expression>>();
            IList<Expression> otherExps = new List<Expression>();

            commonParts = gatherOrExpressions(commonParts, visitor, contextItemType, map, otherExps, orExpr);

            if (commonParts <= 1)
            {
                return orExpr;
            }

            Expression exp = null;
            Expression current = null;

            RetainedStaticContext rsc = orExpr.getRetainedStaticContext();

            foreach (KeyValuePair<Expression, IList<Expression>> entry in map)
            {
                // Each group becomes a GeneralComparison20 with the collected right sides in a
                // block. The type-checked form replaces it when typeCheck returns non-null, and
                // the groups are or-ed together in dictionary order.
                Expression gc = new GeneralComparison20(entry.Key, OperatorSymbol.EQUALS, Block.makeBlock(entry.Value));
                gc.setRetainedStaticContext(rsc);
                Expression tc = gc.typeCheck(visitor, contextItemType);
                if (tc != null)
                {
                    gc = tc;
                }
                if (current != null)
                {
                    exp = new OrExpression(current, gc);
                    current = exp;
                }
                else
                {
                    current = gc;
                    exp = current;
                }
            }

            current = exp;
            // Comparisons that were not merged are or-ed after the groups.
            foreach (Expression exp0 in otherExps)
            {
                if (current != null)
                {
                    exp = new OrExpression(current, exp0);
                    current = exp;
                }
                else
                {
                    current = exp0;
                }
            }
            if (exp != null)
            {
                // The combined expression is type-checked and optimized once more. A result that
                // is a single general comparison goes through optimizeGeneralComparison, which may
                // turn it into a map lookup or a GeneralEqualityEE.
                exp = exp.typeCheck(visitor, contextItemType).optimize(visitor, contextItemType);

                if (exp is GeneralComparison)
                {
                    return optimizeGeneralComparison(visitor, (GeneralComparison)exp, false, contextItemType);
                }
                else
                {
                    return exp;
                }
            }

            return orExpr;
        }

        private int comparisonExprFixup(int commonParts, 
            Dictionary<Expression, IList<Expression>> map, 
            IList<Expression> otherExp, TypeHierarchy th, 
            Expression second, Expression left, Expression right)
        {
            // A value comparison is kept apart when one side may be untypedAtomic without special
            // property 67108864 and the other may be a string or untypedAtomic. General
            // comparisons are always grouped.
            bool eqValueFlag = second is ValueComparison;
            if (eqValueFlag)
            {
                eqValueFlag = ((left.getSpecialProperties() & 67108864) == 0 &&
                        th.relationship(left.getItemType(), BuiltInAtomicType.UNTYPED_ATOMIC) != Affinity.DISJOINT &&
                           (th.relationship(right.getItemType(), BuiltInAtomicType.STRING) != Affinity.DISJOINT ||
                            th.relationship(right.getItemType(), BuiltInAtomicType.UNTYPED_ATOMIC) != Affinity.DISJOINT));
            }

            bool eqGenFlag = second is ValueComparison && ((right.getSpecialProperties() & 67108864) == 0 &&
                        th.relationship(right.getItemType(), BuiltInAtomicType.UNTYPED_ATOMIC) != Affinity.DISJOINT &&
                           (th.relationship(left.getItemType(), BuiltInAtomicType.STRING) != Affinity.DISJOINT ||
                            th.relationship(left.getItemType(), BuiltInAtomicType.UNTYPED_ATOMIC) != Affinity.DISJOINT));

            if (eqValueFlag || eqGenFlag)
            {
                otherExp.Add(second);
            }
            else
            {
                // The first comparison for a left operand starts its list; each later one appends
                // to that list and raises commonParts by one.
                if (!map.ContainsKey(left))
                {
                    IList<Expression> rights = new List<Expression>();
                    rights.Add(right);
                    MapUtils.Put(map, left, rights);
                }
                else
                {
                    MapUtils.Get(map, left).Add(right);
                    commonParts++;
                }
            }
            return commonParts;
        }

        /**
        * Method to extract globally-executable subexpressions of an expression and promote them to global variables.
        *
        * @param expr the expression in question
        * @param visitor used to create any new context-dependent information as needed
        * @param globalVariableManager the registry holding details of global variables used
        *
        * @return an expression with subexpressions extracted, or null if the option is not set
        */

        public override Expression promoteExpressionsToGlobal(Expression expr, GlobalVariableManager globalVariableManager, ExpressionVisitor visitor)
        {
            // Needs option 2; GlobalExtractor does the extraction.
            if (isOptionSet(2))
            {
                GlobalExtractor extractor = new GlobalExtractor(expr, globalVariableManager, visitor);
                return extractor.extractGlobals();
            }
            else
            {
                return null;
            }
        }

        public override Expression eliminateCommonSubexpressions(Expression @in)
        {
            // Needs option 128; the promoter is given this optimizer.
            if (isOptionSet(128))
            {
                CommonSubexpressionPromoter promoter = new CommonSubexpressionPromoter(this);
                return promoter.promoteCommonSubexpressions(@in);
            }
            return @in;
        }

        public override Expression generateMultithreadedInstruction(Expression instruction)
        {
            // Only a ForEach without a tail call, and only when multithreading is allowed, becomes
            // a MultithreadedForEach. It copies the select, the action and the thread-count
            // expression, and keeps the instruction flag.
            if (instruction is ForEach &&
                config.getBooleanProperty(Feature<bool>.ALLOW_MULTITHREADING) &&
                 !((ForEach)instruction).isContainsTailCall())
            {
                MultithreadedForEach instr = new MultithreadedForEach(
                        (((ForEach)instruction).getSelectExpression()),
                        (((ForEach)instruction).getActionExpression()),
                        false,
                        ((ForEach)instruction).getNumberOfThreadsExpression());
                instr.setInstruction(((ForEach)instruction).isInstruction());
                return instr;
            }
            else
            {
                return instruction;
            }

        }

        /**
        * Try to replace an xsl:number instruction with level="any" by an equivalent expression
        * using the accumulator-before() function to access the accumulator that tracks the current
        * value of the count.
        * @param ni the number instruction
        * @param contextInfo information about the context item
        * @return the optimized number instruction, or null if there is no optimization strategy
        */

        public override Expression optimizeNumberInstruction(NumberInstruction ni, ContextItemStaticInfo contextInfo)
        {
            // Applies only to level="any" numbering of the context item with no start-at. A
            // missing count pattern is taken from the context item type when that type is a named
            // node type; otherwise there is no rewrite.
            if (ni.getLevel() == NumberInstruction.ANY &&
                    ni.getSelect() is ContextItemExpression && ni.getStartAt() == null)
            {
                Pattern count = ni.getCount();
                if (count == null)
                {
                    if (contextInfo.getItemType() is NamedXNodeType)
                    {
                        count = new ItemTypePattern(contextInfo.getItemType());
                    }
                    else
                    {
                        return null;
                    }
                }
                Pattern from = ni.getFrom();

                if (Pattern.patternContainsVariable(count) || Pattern.patternContainsVariable(from))
                {
                    // count= or from= can't use local variables or parameters, because the accumulator is
                    // holding a closure compiled in the "global" environment with an EarlyEvaluationContext.
                    return null;
                }

                // Patterns that set current() are not supported, so the method returns null.
                if (count is PatternThatSetsCurrent || from is PatternThatSetsCurrent) {
                    return null;
                }

                // Don't apply the optimization if the context item might be an attribute or namespace node.

                TypeHierarchy th = getConfiguration().getTypeHierarchy();
                if (th.relationship(contextInfo.getItemType(), NodeKindType.ATTRIBUTE) != Affinity.DISJOINT)
                {
                    return null;
                }
                if (th.relationship(contextInfo.getItemType(), NodeKindType.NAMESPACE) != Affinity.DISJOINT)
                {
                    return null;
                }

                // The accumulator rule reads the previous value through a parameter slot named
                // value, and adds 1 to it with integer arithmetic. For example, after the third
                // counted node the value is 3.
                SlotManager slotManager = getConfiguration().makeSlotManager();
                StructuredQName valueName = NamespaceUri.NULL.qName("value");
                slotManager.allocateSlotNumber(valueName, null);

                Expression incremented = new ArithmeticExpression(new SuppliedParameterReference(0),
                        OperatorSymbol.PLUS,
                        Literal.makeLiteral(Int64Value.PLUS_ONE, ni));
                ((ArithmeticExpression)incremented).setCalculator(Calculator.INTEGER_INTEGER[0]);
                incremented.setRetainedStaticContext(ni.getRetainedStaticContext());
                ExpressionTool.allocateSlots(incremented, 1, slotManager);

                AccumulatorRule rule = new AccumulatorRule(incremented, slotManager, false);

                // Each node matching count gets the increment rule in a mode named anon:n followed
                // by a hash code.
                Rule mrule = new Rule(count, rule, 0, 0, 0, 0, 0);
                StructuredQName accName = new StructuredQName("anon", NamespaceUri.ANONYMOUS, "n" + ni.GetHashCode());
                SimpleMode mode = new SimpleMode(accName);
                mode.addRule(count, mrule);

                // With a from pattern, a node matching from resets the value to 0. When count and
                // from can match the same node kind, a node matching both sets the value to 1. For
                // example, with from=chapter and count=para, each chapter restarts the numbering.
                if (from != null)
                {
                    rule = new AccumulatorRule(Literal.makeLiteral(Int64Value.ZERO, ni), slotManager, false);
                    mrule = new Rule(from, rule, 1, 0, 1, 0, 0);
                    mode.addRule(from, mrule);

                    if (th.relationship(count.getItemType(), from.getItemType()) != Affinity.DISJOINT)
                    {
                        IntersectPattern ip = new IntersectPattern(from, count);
                        rule = new AccumulatorRule(
                                Literal.makeLiteral(Int64Value.PLUS_ONE, ni), slotManager, false);
                        mrule = new Rule(ip, rule, 2, 0, 2, 0, 0);
                        mode.addRule(ip, mrule);
                    }
                }

                // Pattern slots are allocated and rule rankings computed before use. A ranking
                // failure abandons the rewrite.
                mode.allocateAllPatternSlots();
                try
                {
                    mode.computeRankings(1);
                }
                catch (XPathException err)
                {
                    return null;
                }

                // An integer accumulator that starts at 0 and applies to all documents is
                // registered in the package as a private component.
                Accumulator acc = new Accumulator();
                acc.setType(SequenceType.SINGLE_INTEGER); // xsl:number always returns a number
                acc.setPreDescentRules(mode);
                acc.setAccumulatorName(accName);
                acc.setInitialValueExpression(Literal.makeLiteral(Int64Value.ZERO, ni));
                acc.setSlotManagerForInitialValueExpression(getConfiguration().makeSlotManager());
                acc.setUniversallyApplicable(true);

                StylesheetPackage pack = (StylesheetPackage)ni.getPackageData();
                pack.getAccumulatorRegistry().addAccumulator(acc);
                Component declaringCom = Component.makeComponent(acc, Visibility.PRIVATE,
                        VisibilityProvenance.DEFAULTED, pack, pack);
                acc.setDeclaringComponent(declaringCom);

                try
                {
                    // The instruction becomes accumulator-before(name)[. ne 0], so a node with no
                    // counted node at or before it yields an empty sequence instead of 0.
                    SystemFunction fn = XSLT30FunctionSet.getInstance().makeFunction("accumulator-before", 1);
                    fn.setRetainedStaticContext(ni.getRetainedStaticContext());
                    Expression call = fn.makeFunctionCall(new StringLiteral(accName.getEQName()));
                    Expression condition = new CompareToIntegerConstant(new ContextItemExpression(), OperatorSymbol.FNE, 0L);
                    Expression filt = new FilterExpression(call, condition);
                    if (!(ni.getSelect() is ContextItemExpression))
                    {
                        filt = new SlashExpression(ni.getSelect(), filt);
                    }
                    ExpressionTool.copyLocationInfo(ni, filt);
                    filt.setRetainedStaticContext(ni.getRetainedStaticContext());
                    trace("Replaced xsl:number instruction by accumulator", filt);
                    return filt;
                }
                catch (XPathException impossible)
                {
                    throw new AssertionError(impossible);
                }
            }
            else
            {
                return null;
            }
        }

        public override void assessFunctionStreamability(XSLFunction sourceFunction, UserFunction compiledFunction)
        {
            // Functions without declared streamability are not checked. All others are checked
            // against the posture and sweep of their body, analysed with no context item.
            FunctionStreamability decStreamability = compiledFunction.getDeclaredStreamability();
            if (decStreamability == FunctionStreamability.UNCLASSIFIED)
            {
                return;
            }
            IList<string> reasons = new List<string>();
            PostureAndSweep actualStreamability = Streamability.getStreamability(compiledFunction.getBody(), ContextItemStaticInfoEE.ABSENT, reasons);
            switch (decStreamability)
            {
                case FunctionStreamability.ABSORBING:
                    // Absorbing: a roaming posture or a free-ranging sweep fails, with the
                    // analysis reasons appended; otherwise the result must be grounded.
                    if (actualStreamability.getPosture() == Posture.ROAMING || actualStreamability.getSweep() == Sweep.FREE_RANGING)
                    {
                        StringBuilder message = new StringBuilder("Function " + compiledFunction.getFunctionName().getDisplayName() +
                                " is not streamable");
                        foreach (string reason in reasons)
                        {
                            message.append(". ").append(reason);
                        }
                        unstreamableFunction(sourceFunction, compiledFunction, message.ToString());
                    }
                    else
                    {
                        if (actualStreamability.getPosture() != Posture.GROUNDED)
                        {
                            string message = "A function with streamability=absorbing must return grounded items";
                            unstreamableFunction(sourceFunction, compiledFunction, message);
                        }
                    }
                    return;

                // The remaining categories test one rule after another and report only the first
                // failure. Ascent requires a first argument that allows at most one item, a
                // grounded or climbing result, and a motionless sweep.
                case FunctionStreamability.ASCENT:
                    // can't say much more other than check the first argument
                    if (Cardinality.allowsMany(compiledFunction.getArgumentType(0).getCardinality()))
                    {
                        string message = "The first argument of a function with streamability=ascent must not accept a sequence of more than one item";
                        unstreamableFunction(sourceFunction, compiledFunction, message);
                    }
                    else if (actualStreamability.getPosture() != Posture.GROUNDED && actualStreamability.getPosture() != Posture.CLIMBING)
                    {
                        string message = "A function with streamability=ascent must return either grounded items " +
                                "or nodes reachable via the ancestor-or-self axis";
                        unstreamableFunction(sourceFunction, compiledFunction, message);
                    }
                    else if (actualStreamability.getSweep() != Sweep.MOTIONLESS)
                    {
                        string message = "A function with streamability=ascent must not consume the input stream";
                        unstreamableFunction(sourceFunction, compiledFunction, message);
                    }
                    return;

                case FunctionStreamability.FILTER:
                    // Filter requires a first argument that allows at most one item, a striding
                    // result and a motionless sweep.
                    if (Cardinality.allowsMany(compiledFunction.getArgumentType(0).getCardinality()))
                    {
                        string message = "The first argument of a function with streamability=filter must not accept a sequence of more than one item";
                        unstreamableFunction(sourceFunction, compiledFunction, message);
                    }
                    else if (actualStreamability.getPosture() != Posture.STRIDING)
                    {
                        string message = "A function with streamability=filter must return striding nodes";
                        unstreamableFunction(sourceFunction, compiledFunction, message);
                    }
                    else if (actualStreamability.getSweep() != Sweep.MOTIONLESS)
                    {
                        string message = "A function with streamability=filter must not consume the input stream";
                        unstreamableFunction(sourceFunction, compiledFunction, message);
                    }
                    return;

                case FunctionStreamability.INSPECTION:
                    // Inspection requires a first argument that allows at most one item, a
                    // grounded result and a motionless sweep.
                    if (Cardinality.allowsMany(compiledFunction.getArgumentType(0).getCardinality()))
                    {
                        string message = "The first argument of a function with streamability=inspection must not accept a sequence of more than one item";
                        unstreamableFunction(sourceFunction, compiledFunction, message);
                    }
                    else if (actualStreamability.getPosture() != Posture.GROUNDED)
                    {
                        string message = "A function with streamability=inspection must not return streamed nodes";
                        unstreamableFunction(sourceFunction, compiledFunction, message);
                    }
                    else if (actualStreamability.getSweep() != Sweep.MOTIONLESS)
                    {
                        string message = "A function with streamability=inspection must not consume the input stream";
                        unstreamableFunction(sourceFunction, compiledFunction, message);
                    }
                    return;

                case FunctionStreamability.SHALLOW_DESCENT:
                    // Shallow-descent requires a first argument that allows at most one item, a
                    // striding result, and any sweep except free-ranging.
                    if (Cardinality.allowsMany(compiledFunction.getArgumentType(0).getCardinality()))
                    {
                        string message = "The first argument of a function with streamability=shallow-descent must not accept a sequence of more than one item";
                        unstreamableFunction(sourceFunction, compiledFunction, message);
                    }
                    else if (actualStreamability.getPosture() != Posture.STRIDING)
                    {
                        string message = "A function with streamability=shallow-descent must be striding (that is, must return " +
                                "nodes reachable via the child or attribute axis)";
                        unstreamableFunction(sourceFunction, compiledFunction, message);
                    }
                    else if (actualStreamability.getSweep() == Sweep.FREE_RANGING)
                    {
                        string message = "The function body is free-ranging";
                        unstreamableFunction(sourceFunction, compiledFunction, message);
                    }
                    return;

                // Deep-descent is accepted without further checks.
                case FunctionStreamability.DEEP_DESCENT:
                    return;
            }
        }

        private void unstreamableFunction(XSLFunction fn, UserFunction compiledFunction, string message)
        {
            // With STREAMING_FALLBACK set, the problem becomes an XTSE3430 warning, the function
            // is reclassified as unclassified, and the compilation is marked to fall back to
            // non-streaming. Otherwise it is a compile error with the same code.
            if (config.getBooleanProperty(Feature<bool>.STREAMING_FALLBACK))
            {
                message += ". Falling back to unstreamed implementation";
                fn.issueWarning(message, "XTSE3430");
                compiledFunction.setDeclaredStreamability(FunctionStreamability.UNCLASSIFIED);
                fn.getCompilation().setFallbackToNonStreaming(true);
            }
            else
            {
                fn.compileError(message, "XTSE3430");
            }
        }
    }
}
