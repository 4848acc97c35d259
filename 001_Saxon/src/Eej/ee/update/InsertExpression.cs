/*
 * Builds and runs an XQuery Update insert expression, which places a source sequence into, before
 * or after a target node. The constructor stores the source and target as operands. typeCheck
 * requires the target to be non-empty and at most one node. copy and export carry over the
 * position, construction mode and namespace flags. At run time the elaborator checks the target's
 * kind and parent and then reads the source in order. Each leading attribute becomes an
 * InsertAttributeAction. The remaining items are built into a fresh tree whose top-level children
 * become one InsertAction. Both kinds of action are added to the pending update list instead of
 * changing the tree directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Saxon.Hej.expr;
using Saxon.Hej.expr.elab;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Ejava.util.function;
using Saxon.Hej.trace;
using Saxon.Eej.ee.xtupdate;
using Builder = Saxon.Hej.@event.Builder;
using PipelineConfiguration = Saxon.Hej.@event.PipelineConfiguration;
using Receiver = Saxon.Hej.@event.Receiver;
using ReceiverOption = Saxon.Hej.@event.ReceiverOption;
using TreeReceiver = Saxon.Hej.@event.TreeReceiver;
using Controller = Saxon.Hej.Controller;
using Validation = Saxon.Hej.lib.Validation;
using Loc = Saxon.Hej.expr.parser.Loc;
using SkipValidator = Saxon.Eej.ee.validate.SkipValidator;
using Type = Saxon.Hej.type.Type;
using Untyped = Saxon.Hej.type.Untyped;
using AnyNodeTest = Saxon.Hej.pattern.nodetest.AnyGNode;

namespace Saxon.Eej.ee.update
{

    /**
     * An InsertExpression represents an updating expression of the form
     * insert (node | attribute) into|after|before node
     */

    public class InsertExpression : BasicUpdatingExpression
    {

        /// <summary>
        /// Only AFTER and BEFORE are tested explicitly; any other value is treated as inserting
        /// into the target node itself.
        /// </summary>
        readonly InsertPosition position;

        /// <summary>
        /// When this equals Validation.STRIP, inserted attributes get type untypedAtomic and other
        /// content passes through a SkipValidator; export writes the value as a decimal number.
        /// </summary>
        private readonly int constructionMode;
        /// <summary>
        /// Passed to both InsertAttributeAction and InsertAction, and exported as the flag letter
        /// "i".
        /// </summary>
        private readonly bool inheritNamespaces;
        /// <summary>
        /// When true, content is appended with ReceiverOption.ALL_NAMESPACES; exported as the flag
        /// letter "p".
        /// </summary>
        private readonly bool preserveNamespaces;
        /// <summary>
        /// Source and target live inside Operand objects so operands() can expose them to generic
        /// tree walks, and the setters replace the child inside the operand.
        /// </summary>
        private readonly Operand sourceOp;
        private readonly Operand targetOp;

        public InsertExpression(Expression source, Expression target, InsertPosition position, int constructionMode,
                                bool inherit, bool preserve)
        {
            sourceOp = new Operand(this, source, OperandRole.SINGLE_ATOMIC);
            targetOp = new Operand(this, target, OperandRole.INSPECT);
            this.position = position;
            this.constructionMode = constructionMode;
            inheritNamespaces = inherit;
            preserveNamespaces = preserve;
        }

        public Expression getSourceExpression()
        {
            return sourceOp.getChildExpression();
        }

        public void setSourceExpression(Expression sourceExpression)
        {
            sourceOp.setChildExpression(sourceExpression);
        }

        public Expression getTargetExpression()
        {
            return targetOp.getChildExpression();
        }

        public void setTargetExpression(Expression targetExpression)
        {
            targetOp.setChildExpression(targetExpression);
        }


        public override IEnumerable<Operand> operands()
        {
            return operandList(sourceOp, targetOp);
        }


        /**
        * Perform type-checking of the expression and its subexpressions. This is the second phase of
        * static optimization.
        * <p/>
        * <p>Static type checking is used to eliminate run-time checks that are known to be unnecessary:
        * for example, checks that an operand of arithmetic operators is numeric. The check also adds
        * code to perform necessary run-time checks and type conversions.</p>
        * <p/>
        * <p>Type checking has to be done at the same time as other expression-tree rewriting, because
        * the static type of an expression is used to decide whether the expression can be rewritten in
        * a particular way. As well as modifying the expression tree, the process returns a type for the
        * result of the expression, so that its superexpression can be checked.</p>
        * <p/>
        * <p>In general error conditions are not reported immediately, but simply result in a run-time
        * error being recorded for later reporting. This is because (a) in many cases the expression is
        * never evaluated, so the error should not be reported, and (b) error recovery is possible in
        * some cases, such as when an expression is used in a boolean context.</p>
        *
        * @param visitor         an expression visitor
        * @param contextInfo Information about the type of the context item
        * @return the original expression, rewritten if appropriate to optimize execution
        * @throws Saxon.Hej.trans.XPathException if an error is discovered during this phase
        *                                (typically a type error)
        */
        public override Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            // Children are checked first, so the target's static type is known before the
            // insert-specific checks narrow it.
            typeCheckChildren(visitor, contextInfo);

            TypeChecker tc = visitor.getConfiguration().getTypeChecker(false);
            Supplier<RoleDiagnostic> supplier2 = () => {
                RoleDiagnostic role = new RoleDiagnostic(RoleDiagnostic.UPDATING_EXPR, "insert", 1);
                role.setErrorCode("XUDY0027");
                return role;
            };
            // This first check requires at least one item; a failure is reported with XUDY0027,
            // the code for an empty target.
            setTargetExpression(tc.staticTypeCheck(getTargetExpression(),
                                                   SequenceType.NON_EMPTY_SEQUENCE,
                                                   supplier2, visitor));
            // The second check, applied to the already-checked target, allows at most one node;
            // its code depends on position: XUTY0006 for before/after, XUTY0005 for into.
            Supplier<RoleDiagnostic> supplier = () => {
                RoleDiagnostic role = new RoleDiagnostic(
                    RoleDiagnostic.UPDATING_EXPR, "insert", 1);
                role.setErrorCode(position == InsertPosition.AFTER || position == InsertPosition.BEFORE
                                      ? "XUTY0006"
                                      : "XUTY0005");
                return role;
            };
            setTargetExpression(tc.staticTypeCheck(getTargetExpression(),
                                                   SequenceType.OPTIONAL_NODE,
                                                   supplier, visitor));
            // Returns this expression, because the rewritten target has already been stored back
            // into its operand by setTargetExpression.
            return this;
        }


        public override Expression copy(RebindingMap rebindings)
        {
            // Both children are copied with the same rebindings, and the location is copied so
            // errors raised by the copy point to the same source position.
            Expression exp = new InsertExpression(getSourceExpression().copy(rebindings),
                                                  getTargetExpression().copy(rebindings),
                                                  position, constructionMode,
                                                  inheritNamespaces, preserveNamespaces);
            ExpressionTool.copyLocationInfo(this, exp);
            return exp;
        }

        public override string getExpressionName()
        {
            return "insert";
        }

        /**
        * Diagnostic display of the expression as a tree
        *
        * @param out the destination to which the expression should be written
        */
        public override void export(ExpressionPresenter @out)
        {
            @out.startElement("insert", this);
            @out.emitAttribute("position", SaxonInsert.encodePosition(position));
            @out.emitAttribute("constructionMode", constructionMode + "");
            // Flags string example: inherit true and preserve false gives "i"; both true gives
            // "ip"; both false gives an empty attribute.
            StringBuilder flags = new StringBuilder(2);
            if (inheritNamespaces)
            {
                flags.append("i");
            }

            if (preserveNamespaces)
            {
                flags.append("p");
            }

            @out.emitAttribute("flags", flags.ToString());
            getSourceExpression().export(@out);
            getTargetExpression().export(@out);
            @out.endElement();
        }

        public override Elaborator getElaborator()
        {
            return new InsertExpressionElaborator();
        }

        private class InsertExpressionElaborator : UpdateElaborator
        {
            public override UpdateEvaluator elaborateForUpdate()
            {
                // Elaboration happens once; the target is compiled to a single-item evaluator and
                // the source to a pull iterator, both reused on every evaluation of the returned
                // lambda.
                InsertExpression expr = (InsertExpression)getExpression();
                ItemEvaluator targetEval = expr.getTargetExpression().makeElaborator().elaborateForItem();
                PullEvaluator sourceEval = expr.getSourceExpression().makeElaborator().elaborateForPull();
                return (context, pul) => {
                    // Collects the non-attribute items in source order for building later;
                    // attributes are turned into actions immediately as they are read.
                    IList<Item> items = new List<Item>();
                    NodeInfo targetNode = (NodeInfo)targetEval(context);
                    // A null result from the item evaluator means the target was empty at run
                    // time, which the static check cannot always rule out.
                    if (targetNode == null)
                    {
                        throw new XPathException("Target of insert expression must not be empty", "XUDY0027")
                            .withLocation(expr.getLocation())
                            .withXPathContext(context);
                    }

                    int kind = targetNode.getNodeKind();
                    if (expr.position == InsertPosition.AFTER || expr.position == InsertPosition.BEFORE)
                    {
                        if (kind != Type.ELEMENT && kind != Type.TEXT && kind != Type.COMMENT &&
                            kind != Type.PROCESSING_INSTRUCTION)
                        {
                            throw new XPathException("When inserting before or after a node, that node " +
                                                     "must be an element, text, comment, or processing-instruction node",
                                                     "XUTY0006")
                                .withLocation(expr.getLocation())
                                .withXPathContext(context);
                        }
                    }
                    else
                    {
                        if (kind != Type.ELEMENT && kind != Type.DOCUMENT)
                        {
                            throw new XPathException("When inserting into a target node, that node " +
                                                     "must be an element or document node", "XUTY0005")
                                .withLocation(expr.getLocation())
                                .withXPathContext(context);
                        }
                    }

                    // For before/after, the nodes go into the target's parent; for into, the
                    // target itself is the destination.
                    NodeInfo destination = expr.position == InsertPosition.AFTER || expr.position == InsertPosition.BEFORE
                                               ? (NodeInfo)targetNode.getParent()
                                               : targetNode;
                    // Only the before/after case can reach this, since the target was already
                    // checked to be non-null.
                    if (destination == null)
                    {
                        throw new XPathException("When inserting before or after a node, that node " +
                                                 "must have a parent", "XUDY0029")
                            .withLocation(expr.getLocation())
                            .withXPathContext(context);
                    }

                    // Both actions and the builder below cast the destination to MutableNodeInfo,
                    // so a node that is not mutable is rejected here.
                    if (!(destination is MutableNodeInfo))
                    {
                        throw new XPathException("Target node of insert expression is not updatable", "SXUP0081")
                            .withLocation(expr.getLocation())
                            .withXPathContext(context);
                    }

                    // Set once any non-attribute item is seen. Example: for the sequence (@a,
                    // <b/>, @c), @a becomes an action, <b/> sets the flag, and @c raises XUTY0004.
                    // The action for @a has already been added to the list by then.
                    bool startedChildren = false;

                    SequenceIterator content = sourceEval(context);
                    Item item;
                    while ((item = content.next()) != null)
                    {
                        if (item is NodeInfo && ((NodeInfo)item).getNodeKind() == Type.ATTRIBUTE)
                        {
                            if (startedChildren)
                            {
                                throw new XPathException(
                                    "Attributes must precede non-attributes in the list of nodes to be inserted",
                                    "XUTY0004")
                                    .withLocation(expr.getLocation())
                                    .withXPathContext(context);
                            }

                            // Attributes need an element destination. If before/after was used and
                            // the parent is a document node, the error is XUDY0030; if into was
                            // used on a document node, the error is XUTY0022.
                            if (destination.getNodeKind() != Type.ELEMENT)
                            {
                                if (expr.position == InsertPosition.AFTER || expr.position == InsertPosition.BEFORE)
                                {
                                    throw new XPathException("When inserting an attribute before or after a node, " +
                                                             "that node must have a parent and the parent must be an element",
                                                             "XUDY0030")
                                        .withLocation(expr.getLocation())
                                        .withXPathContext(context);
                                }

                                throw new XPathException("When inserting an attribute into a target node, " +
                                                         "the target node must be an element", "XUTY0022")
                                    .withLocation(expr.getLocation())
                                    .withXPathContext(context);
                            }

                            NodeInfo att = (NodeInfo)item;
                            SimpleType type;
                            // Despite its name, this variable collects ReceiverOption bits for ID
                            // and IDREF and is passed to the action as its options.
                            int fingerprint = 0;
                            // In strip mode, or when the destination is untyped, the attribute
                            // loses its type and no ID or IDREF bits are set. Otherwise it keeps
                            // its own schema type.
                            if (expr.constructionMode == Validation.STRIP || Untyped.INSTANCE.Equals(destination.getSchemaType()))
                            {
                                type = BuiltInAtomicType.UNTYPED_ATOMIC;
                            }
                            else
                            {
                                type = (SimpleType)att.getSchemaType();
                                // An attribute is marked as an ID either when the node reports
                                // isId or when its name is xml:id.
                                if (att.isId() ||
                                    "id".Equals(att.getLocalPart()) &&
                                    NamespaceUri.XML.Equals(att.getNamespaceUri()))
                                {
                                    fingerprint |= ReceiverOption.IS_ID;
                                }

                                if (att.isIdref())
                                {
                                    fingerprint |= ReceiverOption.IS_IDREF;
                                }
                            }

                            try
                            {
                                // The action receives the attribute's name, its string value, the
                                // chosen type and bits, but not the attribute node itself.
                                PendingUpdateAction pendingUpdateAction = new InsertAttributeAction(
                                    (MutableNodeInfo)destination,
                                    NameOfNode.makeName(att),
                                    type,
                                    att.getStringValue(),
                                    fingerprint,
                                    expr.inheritNamespaces);
                                pendingUpdateAction.setOriginator(expr);
                                ((PendingUpdateListImpl)pul).add(pendingUpdateAction);
                            }
                            catch (XPathException err)
                            {
                                // Errors from building the action keep any location they already
                                // have and otherwise take this expression's location and context.
                                throw err.maybeWithLocation(expr.getLocation())
                                    .maybeWithContext(context);
                            }
                        }
                        else
                        {
                            // Atomic values as well as non-attribute nodes land here, and any
                            // attribute that follows now fails.
                            startedChildren = true;
                            items.Add(item);
                        }
                    }

                    // When the source held only attributes, or nothing at all, no InsertAction is
                    // added.
                    if (items.Count != 0)
                    {
                        // The builder is obtained from the destination node itself, and the new
                        // content is built in the tree that this builder creates.
                        Builder builder = ((MutableNodeInfo)destination).newBuilder();
                        Controller controller = context.getController();
                        // Line numbering follows the configuration, and the pipeline carries the
                        // host language and the dynamic context.
                        builder.setLineNumbering(controller.getConfiguration().isLineNumbering());
                        PipelineConfiguration pipe = controller.makePipelineConfiguration();
                        pipe.setHostLanguage(expr.getPackageData().getHostLanguage());
                        pipe.setXPathContext(context);
                        builder.setPipelineConfiguration(pipe);

                        Receiver r = builder;
                        // This uses the same test as for attributes, so in strip mode or an
                        // untyped destination, element content goes through SkipValidator before
                        // reaching the builder.
                        if (expr.constructionMode == Validation.STRIP || Untyped.INSTANCE.Equals(destination.getSchemaType()))
                        {
                            r = new SkipValidator(r);
                        }

                        // The items are wrapped in a document start and end so that a sequence of
                        // several top-level nodes has one root to build under.
                        TreeReceiver receiver = new TreeReceiver(r);
                        receiver.setPipelineConfiguration(pipe);
                        receiver.open();
                        receiver.startDocument(0);
                        // Without the preserve flag, opts is 0, so only the default namespace
                        // handling of append applies.
                        int opts = expr.preserveNamespaces ? ReceiverOption.ALL_NAMESPACES : 0;
                        foreach (Item nextItem in items)
                        {
                            receiver.append(nextItem, Loc.NONE, opts);
                        }

                        receiver.endDocument();
                        receiver.close();

                        // The top-level children of the built root are the nodes to insert.
                        // Example: appending <a/> and <b/> yields a root with two children, so
                        // length is 2.
                        SequenceExtent content2 = SequenceExtent.from(builder.getCurrentRoot()
                            .iterateChildAxis(AnyNodeTest.TEST));
                        int length = content2.getLength();
                        NodeInfo[] inserted = new NodeInfo[length];
                        for (int i = 0; i < length; i++)
                        {
                            inserted[i] = (NodeInfo)content2.itemAt(i);
                        }

                        // The action is given the original target node and the position, not the
                        // destination used for building and checks.
                        PendingUpdateAction action = new InsertAction(inserted, (MutableNodeInfo)targetNode,
                                                                      expr.position, expr.inheritNamespaces);
                        action.setOriginator(expr);
                        ((PendingUpdateListImpl)pul).add(action);
                    }
                };
            }
        }

    }
}
