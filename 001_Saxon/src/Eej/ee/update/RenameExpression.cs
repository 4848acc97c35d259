/*
 * Compiles and runs an XQuery Update rename expression, whose target must be one element,
 * attribute or processing-instruction node and whose new name must be a string, untypedAtomic or
 * QName. typeCheck tightens both operands statically and rejects a name whose type can never be
 * one of the three accepted types. At run time the elaborator evaluates the target and then the
 * name. It resolves a lexical name through the captured namespace resolver and default namespace,
 * and checks for conflicting prefix bindings. Finally it adds a RenameAction to the pending update
 * list, so the tree itself is not changed here.
 */
using Saxon.Eej.ee.validate;
using Saxon.Hej.expr;
using Saxon.Hej.expr.elab;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.pattern.nodetest;
using Saxon.Hej.trace;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using System;
using System.Collections.Generic;

namespace Saxon.Eej.ee.update {
    /// <summary>
    /// A rename expression is of the form "rename (expr1) as (expr2)"
    /// </summary>
    public class RenameExpression: BasicUpdatingExpression {

        /// <summary>
        /// Captured at compile time and used only at run time, to map the prefix of a string-valued
        /// new name to its URI; unprefixed names never consult it.
        /// </summary>
        private readonly Saxon.Hej.om.NamespaceResolver nsContext; // needed for evaluating QNames
        /// <summary>
        /// Applied only when the new name is an unprefixed string and the target is an element.
        /// Attributes and processing instructions get no namespace in that case; a null argument is
        /// normalised to NamespaceUri.NULL.
        /// </summary>
        private readonly NamespaceUri defaultNamespace; // the default namespace for element names
        private readonly Operand nameOp;
        private readonly Operand targetOp;

        /// <summary>
        /// Passed through unchanged to RenameAction and exported as the flag "i".
        /// </summary>
        private readonly bool inheritNamespaces;  // true if the inherit flag is set


        /// <summary>
        /// The target is registered with an inspect role and the name as a single atomic value;
        /// operands() and export both list the target before the name.
        /// </summary>
        public RenameExpression(Expression target, Expression name,
                                Saxon.Hej.om.NamespaceResolver nsContext,
                                NamespaceUri defaultNamespace, bool inherit) {
            nameOp = new Operand(this, name, OperandRole.SINGLE_ATOMIC);
            targetOp = new Operand(this, target, OperandRole.INSPECT);
            this.nsContext = nsContext;
            this.defaultNamespace = defaultNamespace ?? NamespaceUri.NULL;
            this.inheritNamespaces = inherit;
        }

        public Expression getTargetExp() {
            return targetOp.getChildExpression();
        }

        public void setTargetExp(Expression targetExpression) {
            targetOp.setChildExpression(targetExpression);
        }

        public Expression getNameExp() {
            return nameOp.getChildExpression();
        }

        public void setNameExp(Expression nameExpression) {
            nameOp.setChildExpression(nameExpression);
        }

        public override IEnumerable<Operand> operands() {
            return operandList(targetOp, nameOp);
        }

        /// <summary>
        /// Child type checks run first, so the checks below see the checked operands. The target is
        /// checked twice: the non-empty check raises XUDY0027 for an empty target and the
        /// optional-node check raises XUTY0012 for a non-node, so only exactly one node passes. The
        /// name must be a single atomic value.
        /// </summary>
        public override Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo) {
            typeCheckChildren(visitor, contextInfo);
            var tc = visitor.getConfiguration().getTypeChecker(false);
            setTargetExp(tc.staticTypeCheck(getTargetExp(), SequenceType.NON_EMPTY_SEQUENCE,
                () => {
                    var diag = new RoleDiagnostic(RoleDiagnostic.UPDATING_EXPR, "insert", 1);
                    diag.setErrorCode("XUDY0027");
                    return diag;
                },
                visitor));
            setTargetExp(tc.staticTypeCheck(getTargetExp(), SequenceType.OPTIONAL_NODE,
                 () => {
                     var diag = new RoleDiagnostic(RoleDiagnostic.UPDATING_EXPR, "rename", 0);
                     diag.setErrorCode("XUTY0012");
                     return diag;
                 },
                visitor));
            setNameExp(tc.staticTypeCheck(getNameExp(), SequenceType.SINGLE_ATOMIC,
                 () => {
                     var diag = new RoleDiagnostic(RoleDiagnostic.UPDATING_EXPR, "rename", 1);
                     diag.setErrorCode("XPTY0004");
                     return diag;
                 },
                visitor));

            // Only a name type that can never be a string, untypedAtomic or QName is rejected
            // here. A type that overlaps any of them, such as xs:anyAtomicType, passes and is
            // checked again at run time.
            var th = visitor.getConfiguration().getTypeHierarchy();
            var nameItemType = getNameExp().getItemType();
            if (th.relationship(nameItemType, BuiltInAtomicType.STRING) == Affinity.DISJOINT &&
                th.relationship(nameItemType, BuiltInAtomicType.UNTYPED_ATOMIC) == Affinity.DISJOINT &&
                th.relationship(nameItemType, BuiltInAtomicType.QNAME) == Affinity.DISJOINT) {

                throw new Saxon.Hej.trans.XPathException("The new name must be a string, QName, or untypedAtomic")
                    .withErrorCode("XPTY0004")
                    .asTypeError()
                    .withLocation(getLocation());
            }
            return this;
        }


        /// <summary>
        /// The location is copied explicitly because the constructor does not set it; the resolver
        /// and default namespace references are shared with the copy.
        /// </summary>
        public override Expression copy(RebindingMap rebindings) {
            var exp = new RenameExpression(getTargetExp().copy(rebindings), getNameExp().copy(rebindings),
                    nsContext, defaultNamespace, inheritNamespaces);
            ExpressionTool.copyLocationInfo(this, exp);
            return exp;
        }


        public override void export(ExpressionPresenter presenter) {
            presenter.startElement("rename", this);
            if (inheritNamespaces) {
                presenter.emitAttribute("flags", "i");
            }
            getTargetExp().export(presenter);
            getNameExp().export(presenter);
            presenter.endElement();
        }

        public override string getExpressionName() => "rename";

        public override Elaborator getElaborator() {
            return new RenameExpressionElaborator();
        }

        private class RenameExpressionElaborator : UpdateElaborator {
            /// <summary>
            /// Both operands are elaborated once into item evaluators; the returned lambda runs for
            /// each evaluation and only records an action.
            /// </summary>
            public override UpdateEvaluator elaborateForUpdate() {
                var expr = (RenameExpression) getExpression();
                var targetEval = expr.getTargetExp().makeElaborator().elaborateForItem();
                var nameEval = expr.getNameExp().makeElaborator().elaborateForItem();
                return (context, pul) => {
                    // Evaluate the target
                    var item = (NodeInfo)targetEval(context);
                    // Only element, attribute and processing-instruction nodes can be renamed. Any
                    // other kind, such as a text node, raises XUTY0012 before the name is even
                    // evaluated.
                    int kind = item.getNodeKind();
                    if (kind != Saxon.Hej.type.Type.ELEMENT && kind != Saxon.Hej.type.Type.ATTRIBUTE
                                                               && kind != Saxon.Hej.type.Type.PROCESSING_INSTRUCTION) {
                        throw new Saxon.Hej.trans.XPathException("Node to be renamed is not an element, attribute, or processing-instruction", "XUTY0012")
                            .withLocation(expr.getLocation());
                    }
                    // The node's tree must report itself mutable, otherwise SXUP0081 is raised.
                    if (!item.getTreeInfo().isMutable()) {
                        throw new Saxon.Hej.trans.XPathException("Node to be renamed is not updatable", "SXUP0081")
                            .withLocation(expr.getLocation());
                    }

                    // Evaluate the new name

                    var newNameEval = (AtomicValue) nameEval(context);
                    string prefix, newLocalName;
                    NamespaceUri uri;
                    // A string is split into prefix and local part: "p:item" gives prefix "p" and
                    // local name "item", while "item" gives an empty prefix. A lexically invalid
                    // name raises XQDY0074.
                    if (newNameEval is StringValue) {
                        var strValue = newNameEval.getStringValue();
                        try {
                            var parts = NameChecker.getQNameParts(strValue);
                            prefix = parts[0];
                            newLocalName = parts[1];
                        } catch (QNameException err) {
                            throw new Saxon.Hej.trans.XPathException("Invalid node name. " + err.Message, "XQDY0074", expr.getLocation())
                                .withXPathContext(context);
                        }
                        // An unprefixed string takes the default namespace only for elements, so
                        // an attribute renamed to "item" ends up in no namespace.
                        if (prefix.Length == 0) {
                            uri = kind == Saxon.Hej.type.Type.ELEMENT ? expr.defaultNamespace : NamespaceUri.NULL;
                        } else {
                            // The prefix is looked up in the compile-time resolver; a null result
                            // means the prefix is undeclared and raises XQDY0074.
                            uri = expr.nsContext.getURIForPrefix(prefix, true);
                            if (uri == null) {
                                throw new Saxon.Hej.trans.XPathException("Undeclared prefix in new node name: " + prefix, "XQDY0074", expr.getLocation())
                                    .withXPathContext(context);
                            }
                        }
                    } else if (newNameEval is QNameValue) {
                        // A QName already carries its URI and prefix, so it needs no resolution.
                        newLocalName = ((QNameValue)newNameEval).getLocalName();
                        uri = ((QNameValue)newNameEval).getNamespaceURI();
                        prefix = ((QNameValue)newNameEval).getPrefix();
                    } else {
                        // Reached for any other atomic value that passed the static check, for
                        // example an integer when the static type was xs:anyAtomicType.
                        throw new Saxon.Hej.trans.XPathException("Computed element name has incorrect type")
                            .withErrorCode("XPTY0004")
                            .asTypeError()
                            .withXPathContext(context)
                            .withLocation(expr.getLocation());
                    }

                    // Process the new name

                    if (uri.isEmpty()) {
                        // A name in no namespace cannot keep a prefix, so a QName with prefix "p"
                        // and an empty URI becomes unprefixed.
                        prefix = "";
                    }
                    // The reserved prefix xmlns is never used as given; it is replaced by x-xmlns
                    // before the name is built.
                    if (prefix.Equals("xmlns")) {
                        prefix = "x-xmlns";
                    }
                    // A processing-instruction name must be a plain name. Any prefix or URI raises
                    // XUDY0025, and "xml" in any letter case, such as "XmL", raises XQDY0064.
                    if (kind == Saxon.Hej.type.Type.PROCESSING_INSTRUCTION) {
                        if (prefix.Length > 0 || !uri.isEmpty()) {
                            throw new Saxon.Hej.trans.XPathException("Processing instruction cannot be in a namespace")
                                .withErrorCode("XUDY0025")
                                .asTypeError()
                                .withXPathContext(context)
                                .withLocation(expr.getLocation());
                        }
                        if (StringUtils.stringEqualsIgnoreCase(newLocalName, "xml")) {
                            throw new Saxon.Hej.trans.XPathException("Processing instruction cannot be named 'xml'")
                                .withErrorCode("XQDY0064")
                                .withXPathContext(context)
                                .withLocation(expr.getLocation());
                        }
                    }

                    // Construct the new name

                    var newName = new Saxon.Hej.om.FingerprintedQName(prefix, uri, newLocalName);

                    // Check there's no conflict: that the proposed attribute name or prefix for an element does not
                    // conflict with another binding for the same prefix

                    var parent = item;
                    // An attribute's prefix is checked against the bindings on its owning element,
                    // and an element's prefix against its own bindings. Processing instructions
                    // skip the check, as does an attribute with no parent.
                    if (kind == Saxon.Hej.type.Type.ATTRIBUTE) {
                        parent = (NodeInfo)item.getParent();
                    } else if (kind == Saxon.Hej.type.Type.PROCESSING_INSTRUCTION) {
                        parent = null;
                    }
                    if (parent != null) {
                        // Unprefixed attributes are exempt because they never use the default
                        // namespace, while an element's empty prefix is checked against the
                        // default namespace binding.
                        if (kind == Saxon.Hej.type.Type.ELEMENT || prefix.Length != 0) {
                            var uriInScope = parent.getAllNamespaces().getURIForPrefix(prefix, true);
                            // A conflict exists only when the prefix is already bound to a
                            // different non-empty URI. With p bound to URI A, renaming to p:x in
                            // URI B raises XUDY0023, whereas p:x in A, or an unbound p, passes.
                            if (uriInScope != null && !uriInScope.isEmpty() && !uriInScope.Equals(uri)) {
                                throw new Saxon.Hej.trans.XPathException("New name conflicts with existing namespace binding")
                                    .withErrorCode("XUDY0023")
                                    .asTypeError()
                                    .withXPathContext(context)
                                    .withLocation(expr.getLocation());
                            }
                        }
                    }

                    // Construct the action

                    try {
                        // Errors raised while building or adding the action receive this
                        // expression's location and context when they lack them.
                        var action = new RenameAction(item, newName, expr.inheritNamespaces);
                        action.setOriginator(expr);
                        ((PendingUpdateListImpl)pul).add(action);
                    } catch (Saxon.Hej.trans.XPathException err) {
                        throw err.maybeWithLocation(expr.getLocation()).maybeWithContext(context);
                    }
                };
            }
        }
    }
}
