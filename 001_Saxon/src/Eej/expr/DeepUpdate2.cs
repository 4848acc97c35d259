using System.Collections.Generic;
using Saxon.Ejava.util;
using Saxon.Ejava.util.function;
using Saxon.Eej.functions.qt4.pin;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.elab;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.functions.hof;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.trace;
using Saxon.Hej.tree.iter;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.expr
{
    /// <summary>
    /// This expression is a replacement for a call on the update() extension function, to cope
    /// with nested updates.
    /// </summary>

    public class DeepUpdate2 : Instruction
    {

        /// <summary>
        /// Tells whether the root is statically known to be a map, an array, or neither. This
        /// drives the type check and the export flags.
        /// </summary>
        private readonly UpdateTarget operation;

        private readonly Operand rootOp;
        private readonly Operand selectOp;
        private readonly Operand actionOp;

        public DeepUpdate2(UpdateTarget operation,
                           Expression root,
                           Expression select,
                           Expression action)
        {
            this.operation = operation;
            rootOp = new Operand(this, root, OperandRole.INSPECT);
            // Select and action are evaluated with a focus set by this instruction, not the
            // caller's focus.
            selectOp = new Operand(this, select, OperandRole.FOCUS_CONTROLLED_ACTION);
            actionOp = new Operand(this, action, OperandRole.FOCUS_CONTROLLED_ACTION);
        }

        public Expression getRootExpression()
        {
            return rootOp.getChildExpression();
        }

        public Expression getSelectExpression()
        {
            return selectOp.getChildExpression();
        }

        public Expression getActionExpression()
        {
            return actionOp.getChildExpression();
        }

        public void setRootExpression(Expression expr)
        {
            rootOp.setChildExpression(expr);
        }

        public void setSelectExpression(Expression expr)
        {
            selectOp.setChildExpression(expr);
        }

        public void setActionExpression(Expression expr)
        {
            actionOp.setChildExpression(expr);
        }

        public override IEnumerable<Operand> operands()
        {
            return operandList(rootOp, selectOp, actionOp);
        }

        public override int getInstructionNameCode()
        {
            return 259;
        }

        public override Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            rootOp.typeCheck(visitor, contextInfo);
            // The select expression is type-checked with the root's type as context item, and the
            // action with the select's type, matching the focus used at run time.
            ContextItemStaticInfo selectContextInfo =
                new ContextItemStaticInfo(getRootExpression().getItemType());
            selectOp.typeCheck(visitor, selectContextInfo);
            ContextItemStaticInfo actionContextInfo =
                new ContextItemStaticInfo(getSelectExpression().getItemType());
            actionOp.typeCheck(visitor, actionContextInfo);
            TypeChecker tc = visitor.getConfiguration().getTypeChecker(false);
            // When the target kind is UNKNOWN, the root gets no static map or array check. A wrong
            // kind is then reported at run time by makePinnedRoot.
            if (operation != UpdateTarget.UNKNOWN)
            {
                Supplier<RoleDiagnostic> role = () => new RoleDiagnostic(18, "update/root", 0);
                SequenceType required = operation == UpdateTarget.MAP ? SequenceType.SINGLE_MAP : ArrayItemType.SINGLE_ARRAY;
                setRootExpression(
                    tc.staticTypeCheck(getRootExpression(), required, role, visitor));
            }

            return this;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            DeepUpdate2 d2 = new DeepUpdate2(
                operation, getRootExpression().copy(rebindings), getSelectExpression().copy(rebindings),
                getActionExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, d2);
            return d2;
        }

        public override ItemType getItemType()
        {
            // The result has the root's static type, because the update yields a modified copy of
            // the root.
            return getRootExpression().getItemType();
        }

        /// <summary>
        /// Pinning labels the root so that every item reached through it carries a label giving its
        /// parent, key and position. The update loop depends on those labels.
        /// </summary>
        private static FunctionItem makePinnedRoot(Item root)
        {
            if (root is MapItem)
            {
                return LabeledMapItem.makePinnedMapItem((MapItem)root);
            }
            else if (root is ArrayItem)
            {
                return LabeledArrayItem.makePinnedArrayItem((ArrayItem)root);
            }
            else
            {
                throw new XPathException("Argument to fn:pin() must be a single map or array")
                    .withErrorCode("XPTY0004")
                    .asTypeError();
            }
        }

        public override void export(ExpressionPresenter @out)
        {
            @out.startElement("deepUpdate", this);
            // Each flag letter must stay in step with the UpdateTarget value read back when the
            // export is loaded.
            string flags = operation switch
            {
                UpdateTarget.MAP => "m",
                UpdateTarget.ARRAY => "a",
                UpdateTarget.UNKNOWN => "u",
            };

            @out.emitAttribute("flags", flags);
            @out.setChildRole("root");
            getRootExpression().export(@out);
            @out.setChildRole("select");
            getSelectExpression().export(@out);
            @out.setChildRole("action");
            getActionExpression().export(@out);
            @out.endElement();
        }

        private class DeepUpdateElaborator : PushElaborator
        {
            public override PushEvaluator elaborateForPush()
            {
                DeepUpdate2 expr = (DeepUpdate2)getExpression();
                ItemEvaluator rootEval = expr.getRootExpression().makeElaborator().elaborateForItem();
                PullEvaluator selectPuller = expr.getSelectExpression().makeElaborator().elaborateForPull();
                SequenceEvaluator actionEval = expr.getActionExpression().makeElaborator().eagerly();

                return delegate (Outputter output, XPathContext context) {
                    try
                    {
                        // Get the original root
                        Item originalRoot = rootEval(context);
                        FunctionItem root = makePinnedRoot(originalRoot);

                        // Evaluate the select expression consecutively with the root as context item
                        XPathContext c3 = context.newMinorContext();
                        c3.setCurrentIterator(new ManualIterator(root));
                        // Keyed by identity and mapping each parent already rewritten to its new
                        // version. A second change under the same parent then builds on the first
                        // change's copy, so earlier edits are kept.
                        IdentityHashMap<Item, Item> copiedNodes = new IdentityHashMap<Item, Item>();
                        XPathContext c4 = c3.newMinorContext();
                        // The focus-tracking iterator becomes the action's current iterator, so
                        // the action sees each selected item as its context item.
                        FocusIterator forEachIter = new FocusTrackingIterator(selectPuller(c3));
                        c4.setCurrentIterator(forEachIter);
                        Item currentItem;
                        // Stays the original root if nothing is selected. If the selected item is
                        // the root itself, which has no parent, it becomes the action's result.
                        GroundedValue newRoot = originalRoot;
                        while ((currentItem = forEachIter.next()) != null)
                        {
                            // retrieve the label that marks the position of the item in its parent
                            MapItem currentLabel = currentItem.getLabel();
                            if (currentLabel == null)
                            {
                                throw new XPathException("Update expression: selected value " + Err.depict(currentItem) + " is not a labeled item", "XXXX9999");
                            }
                            // evaluate the action expression to define the new content of the selected item
                            GroundedValue translation = actionEval.evaluate(c4).materialize();
                            Item parent = (Item)currentLabel.getU(LabelTool.PARENT_KEY);
                            GroundedValue replacement = translation;
                            if (parent == null)
                            {
                                newRoot = translation;
                            }

                            // To update the XDM tree, we need to start with the lowest level and work upwards towards the root.
                            // This is because replacing a component of an XDM structure between the first component and the root also replaces
                            // the reference to the first component, so any references to the earlier structure have to be replaced first.
                            while (parent != null)
                            {
                                Item replacementParent = parent;
                                if (copiedNodes.ContainsKey(parent))
                                {
                                    // Use a copy of the parent node if this is the second or subsequent
                                    // child of the same parent node to be modified
                                    replacementParent = copiedNodes.Get(parent);
                                }

                                // Get the position of the replaced item within its parent
                                int itemPosition = ((IntegerValue)currentLabel.getU(LabelTool.POSITION_KEY)).asSubscript();

                                // For arrays and maps, there are two levels to insert: the position within the array/map,
                                // and the position within the item value, e.g. a child node.
                                if (replacementParent is ArrayItem)
                                {
                                    // we need both the position within the array, and the position within the item at that
                                    // position within the array
                                    int keyInArray = ((IntegerValue)currentLabel.getU(LabelTool.KEY_KEY)).asSubscript() - 1;

                                    GroundedValue original = ((ArrayItem)replacementParent).get(keyInArray);
                                    GroundedValue newValue = replaceItem(original, itemPosition, replacement);
                                    replacement = ((ArrayItem)replacementParent).put(((IntegerValue)currentLabel.getU(LabelTool.KEY_KEY)).asSubscript() - 1, newValue);
                                }
                                else if (replacementParent is MapItem)
                                {
                                    AtomicValue key = (AtomicValue)currentLabel.getU(LabelTool.KEY_KEY);
                                    GroundedValue original = ((MapItem)replacementParent).get(key);
                                    GroundedValue newValue = replaceItem(original, itemPosition, replacement);
                                    replacement = ((MapItem)replacementParent).put((AtomicValue)currentLabel.getU(LabelTool.KEY_KEY), newValue);
                                }

                                // Both the original parent and its current copy map to the new
                                // copy, so later lookups from either one find the latest version.
                                copiedNodes.Put(parent, (Item)replacement);
                                copiedNodes.Put(replacementParent, (Item)replacement);
                                // Climbs one level, and the label of the rebuilt parent becomes
                                // the next position to patch. The loop ends at the root, whose
                                // label has no parent.
                                currentLabel = parent.getLabel();
                                parent = (Item)currentLabel.getU(LabelTool.PARENT_KEY);
                                newRoot = (Item)replacement;
                            }
                            // else the only item is the root.
                        }
                        // Return the final value
                        SequenceIterator resultIter = newRoot.iterate();
                        Item resultItem;
                        while ((resultItem = resultIter.next()) != null)
                        {
                            ((Receiver)output).append(resultItem);
                        }
                    }
                    catch (XPathException err)
                    {
                        // Location and context are attached only when the error does not already
                        // carry them.
                        throw err.maybeWithLocation(expr.getLocation()).maybeWithContext(context);
                    }
                    return null;
                };
            }
        }

        public override Elaborator getElaborator()
        {
            return new DeepUpdateElaborator();
        }

        
        /// <summary>
        /// Return an item sequence consisting of copies of the original, but with the single item at
        /// position p replaced by the supplied value.
        /// </summary>
        /// <param name="input">The original item sequence</param>
        /// <param name="position">The position of the item to be replaced</param>
        /// <param name="replacement">The replacement (a sequence)</param>
        /// <returns>The updated item sequence</returns>
        private static GroundedValue replaceItem(GroundedValue input, int position, GroundedValue replacement)
        {
            // A single-item value whose only item is replaced becomes the replacement itself. For
            // example, replacing position 0 of (x) gives the replacement.
            if (input.getLength() == 1 && position == 0)
            {
                // optimize for the obvious case
                return replacement;
            }
            else
            {
                // Drops the item at the 0-based position and inserts the whole replacement
                // sequence there. For example, replacing position 1 of (a,b,c) with (x,y) gives
                // (a,x,y,c).
                return SequenceTool.toGroundedValue(
                    new InsertBefore.InsertIterator(
                        new FilterFn.PositionalFilterIterator(input.iterate(), (it, pos) => { return pos != position; }),
                        replacement.iterate(),
                        position));
            }

        }

    }

}
