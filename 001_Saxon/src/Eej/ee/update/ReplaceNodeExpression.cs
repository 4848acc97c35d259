/*
 * Compiles and runs an XQuery Update replace-node expression. typeCheck requires the target to be
 * exactly one node. At run time the target must lie in a mutable tree, must not be a namespace or
 * document node, and must have an updatable parent. An attribute target yields a
 * ReplaceAttributeAction built from the replacement attributes. Any other target has its
 * replacement content copied through a builder into new nodes, which a ReplaceNodeAction later
 * puts in its place.
 */
using Saxon.Hej.expr.elab;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.pattern.nodetest;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using System;
using System.Collections.Generic;
using Saxon.Eej.ee.validate;

namespace Saxon.Eej.ee.update
{
	public class ReplaceNodeExpression : BasicUpdatingExpression
	{
		private readonly Operand targetOp;
		private readonly Operand replacementOp;
		/// <summary>
		/// Validation mode; STRIP, like an untyped parent, makes the replacement content untyped.
		/// It is exported as a number.
		/// </summary>
		private readonly int constructionMode;
		private readonly bool inheritNamespaces;  // true if the inherit flag is set

		public ReplaceNodeExpression(Expression target, Expression replacement, int constructionMode, bool inheritNamespaces)
		{
			targetOp = new Operand(this, target, OperandRole.INSPECT);
			replacementOp = new Operand(this, replacement, OperandRole.SINGLE_ATOMIC);
			this.constructionMode = constructionMode;
			this.inheritNamespaces = inheritNamespaces;
		}

		public Expression getTargetExp()
		{
			return targetOp.getChildExpression();
		}

		public void setTargetExp(Expression targetExpression)
		{
			targetOp.setChildExpression(targetExpression);
		}

		public Expression getReplacementExp()
		{
			return replacementOp.getChildExpression();
		}

		public void setReplacementExp(Expression replacement)
		{
			replacementOp.setChildExpression(replacement);
		}

		public override System.Collections.Generic.IEnumerable<Operand> operands()
		{
			return operandList(targetOp, replacementOp);
		}

		/// <summary>
		/// This uses the same two-step check as rename: XUDY0027 for an empty target and XUTY0008
		/// for a non-node, so only exactly one node passes. The replacement is not checked here;
		/// its items are checked one by one at run time.
		/// </summary>
		public override Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
		{
			typeCheckChildren(visitor, contextInfo);
			TypeChecker tc = visitor.getConfiguration().getTypeChecker(false);
			setTargetExp(tc.staticTypeCheck(getTargetExp(), SequenceType.NON_EMPTY_SEQUENCE,
						() =>
						{
							RoleDiagnostic diag = new RoleDiagnostic(RoleDiagnostic.UPDATING_EXPR, "replace", 0);
							diag.setErrorCode("XUDY0027");
							return diag;
						}, visitor));
			setTargetExp(tc.staticTypeCheck(getTargetExp(), SequenceType.OPTIONAL_NODE,
						 () =>
						 {
							 RoleDiagnostic diag = new RoleDiagnostic(RoleDiagnostic.UPDATING_EXPR, "replace", 0);
							 diag.setErrorCode("XUTY0008");
							 return diag;
						 }, visitor));
			return this;
		}

		public override Expression copy(RebindingMap rebindings)
		{
			ReplaceNodeExpression exp = new ReplaceNodeExpression(getTargetExp().copy(rebindings), getReplacementExp().copy(rebindings), constructionMode, inheritNamespaces);
			ExpressionTool.copyLocationInfo(this, exp);
			return exp;
		}

        public override void export(ExpressionPresenter presenter)
        {
            presenter.startElement("replaceNodes", this);
            presenter.emitAttribute("constructionMode", "" + constructionMode);
            if (inheritNamespaces)
            {
                presenter.emitAttribute("flags", "i");
            }
            getTargetExp().export(presenter);
            getReplacementExp().export(presenter);
            presenter.endElement();
        }

        public override string getExpressionName() => "replaceNode";

        public override Elaborator getElaborator() {
            return new ReplaceNodeExpressionElaborator();
        }
        
        private class ReplaceNodeExpressionElaborator: UpdateElaborator {
            public override UpdateEvaluator elaborateForUpdate() {
                var expr = (ReplaceNodeExpression) getExpression();
                var targetEval = expr.getTargetExp().makeElaborator().elaborateForItem();
                // The replacement is pulled through an iterator because it may hold many items,
                // unlike the single-item target.
                var replacementEval = expr.getReplacementExp().makeElaborator().elaborateForPull();

                return (context, pul) => {
                    var contentList = new List<Item>();
                    var target = (NodeInfo) targetEval(context);
                    if (target == null) {
                        throw new XPathException("Target of replace expression must not be empty", "XUDY0027")
                            .withLocation(expr.getLocation());
                    }
                    if (!target.getTreeInfo().isMutable()) {
                        throw new XPathException("Attempting to update a non-updatable tree", "SXUP0081");
                    }

                    var kind = target.getNodeKind();
                    if (kind == Saxon.Hej.type.Type.NAMESPACE) {
                        throw new XPathException("Target of replace expression must not be a namespace node",
                            "XUTY0008").withLocation(expr.getLocation());
                    }
                    if (kind == Saxon.Hej.type.Type.DOCUMENT) {
                        throw new XPathException("Target of replace expression must not be a document node", "XUTY0008")
                            .withLocation(expr.getLocation());
                    }

                    // A node with no parent, such as a standalone element, cannot be replaced
                    // (XUDY0009). The parent must also be mutable, because attribute replacement
                    // and annotation removal act on it.
                    var parent = (NodeInfo) target.getParent();
                    if (parent == null) {
                        throw new XPathException("Target node of replace expression has no parent", "XUDY0009")
                            .withLocation(expr.getLocation());
                    }
                    if (!(parent is MutableNodeInfo)) {
                        throw new XPathException("Target node of replace expression is not updatable", "SXUP0081")
                            .withLocation(expr.getLocation());
                    }

                    // An attribute target accepts only attribute nodes (XUTY0011). Each becomes an
                    // entry in a new attribute map, which may stay empty, so replacing with
                    // nothing simply removes the old attribute.
                    if (kind == Saxon.Hej.type.Type.ATTRIBUTE) {
                        var replacements = replacementEval(context);
                        AttributeMap attributes = EmptyAttributeMap.INSTANCE;
                        Item item;
                        while ((item = replacements.next()) != null) {
                            if (!(item is NodeInfo && ((NodeInfo) item).getNodeKind() == Saxon.Hej.type.Type.ATTRIBUTE)) {
                                throw new XPathException(
                                        "The replacement nodes for an attribute must all be attributes",
                                        "XUTY0011").withLocation(expr.getLocation());
                            }
                            var attribute = (NodeInfo) item;
                            int properties = 0;
                            SimpleType type;
                            // In strip mode or under an untyped parent, attributes become
                            // untypedAtomic and carry no ID flags. Otherwise the source type is
                            // kept and the ID/IDREF flags carried over, with xml:id always flagged
                            // as ID.
                            if (expr.constructionMode == Saxon.Hej.lib.Validation.STRIP ||
                                Saxon.Hej.type.Untyped.INSTANCE.Equals(parent.getSchemaType())) {
                                type = BuiltInAtomicType.UNTYPED_ATOMIC;
                            } else {
                                type = (SimpleType) attribute.getSchemaType();
                                if (attribute.isId() ||
                                    (attribute.getLocalPart().Equals("id") &&
                                     attribute.getNamespaceUri().Equals(NamespaceUri.XML))) {
                                    // xml:id attributes are always of type xs:ID
                                    properties |= ReceiverOption.IS_ID;
                                }
                                if (attribute.isIdref()) {
                                    properties |= ReceiverOption.IS_IDREF;
                                }
                            }
                            // put yields the updated map, which must be reassigned for the
                            // attribute to be kept.
                            attributes = attributes.put(new AttributeInfo(NameOfNode.makeName(attribute), type,
                                    attribute.getStringValue(), Saxon.Hej.expr.parser.Loc.NONE, properties));
                        }
                        // The action targets the parent element and names the old attribute to
                        // remove.
                        var action = new ReplaceAttributeAction(parent, target, attributes, expr.inheritNamespaces);
                        action.setOriginator(expr);
                        ((PendingUpdateListImpl) pul).add(action);
                    } else {
                        var replacements = replacementEval(context);
                        Item item;
                        while ((item = replacements.next()) != null) {
                            // A non-attribute target accepts any items except attribute nodes
                            // (XUTY0010); atomic values are collected as well.
                            if (item is NodeInfo && ((NodeInfo) item).getNodeKind() == Saxon.Hej.type.Type.ATTRIBUTE) {
                                throw new XPathException(
                                        "An attribute node cannot replace a node that is not itself an attribute",
                                        "XUTY0010").withLocation(expr.getLocation());
                            }
                            contentList.Add(item);
                        }

                        // An empty replacement skips the builder and records a replacement by zero
                        // nodes, which removes the target.
                        if (contentList.Count == 0) {
                            try {
                                NodeInfo[] emptyContent = new NodeInfo[0];
                                ReplaceNodeAction action = new ReplaceNodeAction(emptyContent, (MutableNodeInfo) target, expr.inheritNamespaces);
                                action.setOriginator(expr);
                                ((PendingUpdateListImpl) pul).add(action);
                            } catch (XPathException e) {
                                throw e.maybeWithLocation(expr.getLocation()).maybeWithContext(context);
                            }
                            return;
                        }

                        // The new nodes are built with a builder obtained from the parent,
                        // configured with the current line-numbering setting, context and host
                        // language.
                        var builder = ((MutableNodeInfo) parent).newBuilder();
                        var controller = context.getController();
                        builder.setLineNumbering(controller.getConfiguration().isLineNumbering());
                        var pipe = controller.makePipelineConfiguration();
                        pipe.setXPathContext(context);
                        pipe.setHostLanguage(expr.getPackageData().getHostLanguage());
                        builder.setPipelineConfiguration(pipe);

						Receiver outputter = builder;
                        // The same untyped rule as for attributes applies: strip mode or an
                        // untyped parent sends the output through a SkipValidator.
                        if (expr.constructionMode == Saxon.Hej.lib.Validation.STRIP ||
                            Saxon.Hej.type.Untyped.INSTANCE.Equals(parent.getSchemaType())) {
                            outputter = new SkipValidator(builder);
                        }

                        // All items are written as children of one temporary document, and
                        // appended with ALL_NAMESPACES.
                        var tree = new TreeReceiver(outputter);
                        tree.setPipelineConfiguration(pipe);
                        tree.open();
                        tree.startDocument(0);
                        foreach (var it in contentList) {
                            tree.append((Item)it, Saxon.Hej.expr.parser.Loc.NONE, ReceiverOption.ALL_NAMESPACES);
                        }
                        tree.endDocument();
                        tree.close();

                        // now copy the newly created nodes back into the target tree

                        var iter = builder.getCurrentRoot().iterateChildAxis(AnyGNode.TEST);
                        GroundedValue seq;
                        try {
                            // The temporary document's children are materialised, and an unchecked
                            // exception from iteration is unwrapped to its XPathException.
                            seq = SequenceTool.toGroundedValue(iter);
                        } catch (UncheckedXPathException err) {
                            throw err.getXPathException();
                        }

                        // The array is filled in the order the children were returned and becomes
                        // the content that replaces the target.
                        var len = seq.getLength();
                        var newContent = new NodeInfo[len];
                        for (int i = 0; i < len; i++) {
                            newContent[i] = (NodeInfo)seq.itemAt(i);
                        }
                        try {
                            ReplaceNodeAction action = new ReplaceNodeAction(newContent, (MutableNodeInfo) target, expr.inheritNamespaces);
                            action.setOriginator(expr);
                            ((PendingUpdateListImpl) pul).add(action);
                        } catch (XPathException e) {
                            throw e.maybeWithLocation(expr.getLocation()).maybeWithContext(context);
                        }
                    }
                };
            }
        }
    }
}
