/*
 * Evaluates saxon:deep-update. Each map or array produced by the root expression is wrapped so
 * that items reached from it carry labels naming their container and key. The select expression is
 * evaluated against that wrapped root, and the action runs with each selected item as context
 * item. Each action result is written back by walking the selected item's pedigree upward, putting
 * the new value into each enclosing map or array in turn, which yields a new root. An identity map
 * carries updated containers from one selection to the next under the same root, and the final
 * root for each input root is appended to the output.
 */
using System.Collections.Generic;
using Saxon.Eej.functions.qt4.pin;
using Saxon.Eej.xsltextn.pedigree;
using Saxon.Hej.expr;
using Saxon.Hej.expr.elab;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.@event;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.trace;
using Saxon.Hej.tree.iter;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using Saxon.Ejava.util;
using Saxon.Ejava.util.function;

namespace Saxon.Eej.xsltextn.instruct
{
    /**
     * Implements the saxon:deep-update instruction, which replaces selected maps or arrays
     * within a root map or array.
     */

    public class DeepUpdate : Instruction
    {
        /*@NotNull*/
        private readonly Operand rootOp;
        /*@NotNull*/
        private readonly Operand selectOp;
        /*@NotNull*/
        private readonly Operand actionOp;

        /// <summary>
        /// Root is only inspected, while select and action run with a focus set by this
        /// instruction: select once per root item, and action once per selected item.
        /// </summary>
        public DeepUpdate(Expression root, Expression select, Expression action)
        {
            rootOp = new Operand(this, root, OperandRole.INSPECT);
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

        /*@NotNull*/

        public override IEnumerable<Operand> operands()
        {
            return operandList(rootOp, selectOp, actionOp);
        }

        public override int getInstructionNameCode()
        {
            return 259;
        }

        /// <summary>
        /// Order matters here: root is checked first because its item type becomes the static
        /// context item type for select, and select's item type in turn becomes that of action.
        /// </summary>
        public override Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            rootOp.typeCheck(visitor, contextInfo);

            ContextItemStaticInfo cisiSelect = new ContextItemStaticInfo(getRootExpression().getItemType());
            selectOp.typeCheck(visitor, cisiSelect);

            // The type of the context item within the action is now known

            ContextItemStaticInfo cisiAction = new ContextItemStaticInfo(getSelectExpression().getItemType());
            actionOp.typeCheck(visitor, cisiAction);

            TypeChecker tc = visitor.getConfiguration().getTypeChecker(false);

            Supplier<RoleDiagnostic> rootRole = () => new RoleDiagnostic(4, "deep-update/root", 0);
            // Root and select must each yield function items, the type that covers maps and
            // arrays; the action may yield any sequence.
            SequenceType requiredItemSequence = SequenceType.FUNCTION_ITEM_SEQUENCE;
            setRootExpression(tc.staticTypeCheck(getRootExpression(), requiredItemSequence, rootRole, visitor));

            Supplier<RoleDiagnostic> selectRole = () => new RoleDiagnostic(4, "deep-update/select", 0);
            setSelectExpression(tc.staticTypeCheck(getSelectExpression(), requiredItemSequence, selectRole, visitor));

            Supplier<RoleDiagnostic> actionRole = () => new RoleDiagnostic(4, "deep-update/action", 0);
            setActionExpression(tc.staticTypeCheck(getActionExpression(), SequenceType.ANY_SEQUENCE, actionRole, visitor));

            return this;
        }

        /*@NotNull*/

        public override Expression copy(RebindingMap rebindings)
        {
            DeepUpdate fel = new DeepUpdate(
                getRootExpression().copy(rebindings),
                getSelectExpression().copy(rebindings),
                getActionExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, fel);
            return fel;
        }

        /*@NotNull*/

        public override ItemType getItemType()
        {
            // Each output item is an updated copy of a root item, so the root expression's item
            // type also describes the result.
            return getRootExpression().getItemType();
        }

        /**
         * Add labels to pinned maps and arrays to keep track of the item's "pedigree"
         * @param root a root item
         * @return the labeled map or array, or null if the item is neither a map nor an array
         */
        private static Item makeRootWithPedigree(Item root)
        {
            // Wrapping as a pinned item is what lets the items reached from it carry labels that
            // pedigreeOf reads back; any item that is neither a map nor an array gets null and so
            // has no pedigree.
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
                return null;
            }
        }

        /// <summary>
        /// The pedigree a labelled item's label records: its container (null for the root) and its key there, an
        /// array's 1-based key becoming a 0-based index.
        /// </summary>
        private static Pedigree pedigreeOf(Item item)
        {
            MapItem label = item.getLabel();
            // An item with no label, or no parent entry in its label, yields a null container;
            // this marks the root and ends the upward walk in the elaborator.
            LabeledItem container = label?.getU(LabelTool.PARENT_KEY)?.head() as LabeledItem;
            AtomicValue key = label?.getU(LabelTool.KEY_KEY)?.head() as AtomicValue;
            // Array keys are recorded as 1-based integers but ArrayItem.put takes a 0-based index,
            // so a member at key 3 gets index 2.
            return container is ArrayItem ? new Pedigree(container, ((IntegerValue)key).asSubscript() - 1) : new Pedigree(container, key);
        }

        /**
         * Diagnostic print of expression structure. The abstract expression tree
         * is written to the supplied output destination.
         */
        /*@NotNull*/

        public override void export(ExpressionPresenter @out)
        {
            @out.startElement("deepUpdate", this);

            @out.setChildRole("root");
            getRootExpression().export(@out);

            @out.setChildRole("select");
            getSelectExpression().export(@out);

            @out.setChildRole("action");
            getActionExpression().export(@out);

            @out.endElement();
        }

        /*@NotNull*/

        public override Elaborator getElaborator()
        {
            return new DeepUpdateElaborator();
        }

        /**
         * Elaborator for saxon:deep-update instructions
         */
        private class DeepUpdateElaborator : PushElaborator
        {
            public override PushEvaluator elaborateForPush()
            {
                DeepUpdate expr = (DeepUpdate)getExpression();
                // All three child expressions are compiled once here; the returned closure only
                // re-invokes them on each evaluation.
                PullEvaluator rootPuller = expr.getRootExpression().makeElaborator().elaborateForPull();
                PullEvaluator selectPuller = expr.getSelectExpression().makeElaborator().elaborateForPull();
                PullEvaluator actionPuller = expr.getActionExpression().makeElaborator().elaborateForPull();

                return (output, context) => {
                    // Each root item is replaced by its pinned, labelled form before any selection
                    // runs, so that the selected items can be traced back to it.
                    SequenceIterator rootIter = MappingIterator.map(rootPuller.Invoke(context),
                        new SequenceMapper.Lambda(item => SingletonIterator.makeIterator(DeepUpdate.makeRootWithPedigree(item))));
                    // rootContext tracks the root sequence as its focus, so inside select the
                    // context item is the current labelled root.
                    XPathContext rootContext = context.newMinorContext();

                    FocusIterator rootFocus = rootContext.trackFocus(rootIter);
                    Item root;
                    while ((root = rootFocus.next()) != null)
                    {

                        // This map is keyed by object identity: an original (unlabelled, as each
                        // lookup labels it afresh) or already-updated container maps to its newest
                        // version, so several selections under the same root build on each other.
                        IdentityHashMap<Item, Item> replacement = new IdentityHashMap<Item, Item>();
                        // A separate minor context keeps the focus over the selected items apart
                        // from rootContext's focus over the roots.
                        XPathContext selectContext = rootContext.newMinorContext();

                        // Select is evaluated with rootContext, but its results become the focus
                        // of selectContext, so the action sees each selected item as its context
                        // item.
                        FocusIterator selectFocus = selectContext.trackFocus(selectPuller.Invoke(rootContext));
                        Item selected;
                        while ((selected = selectFocus.next()) != null)
                        {
                            // Only items reached from the labelled root carry a pedigree; any
                            // other item cannot be written back, and the error says whether a map,
                            // an array or some other kind of value was selected.
                            if (!(selected is LabeledItem))
                            {
                                // pedigree missing because the context item was not produced by saxon:deep-update
                                if (selected is MapItem)
                                {
                                    throw new XPathException("saxon:deep-update: selected item is a map with no pedigree");
                                }
                                else if (selected is ArrayItem)
                                {
                                    throw new XPathException("saxon:deep-update: selected item is an array with no pedigree");
                                }
                                else
                                {
                                    throw new XPathException("saxon:deep-update: selected value " + Err.depict(selected) +
                                                             " is an instance of " + SequenceTool.getItemType(selected, rootContext.getConfiguration().getTypeHierarchy()) +
                                                             " (expected a map/array with pedigree)");
                                }
                            }

                            // The action runs with the current selected item as context, and its
                            // result is fully materialized before the write-back starts.
                            SequenceIterator resultIter = actionPuller.Invoke(selectContext);
                            GroundedValue updated;

                            try
                            {
                                updated = SequenceTool.toGroundedValue(resultIter);
                            }
                            catch (UncheckedXPathException uxe)
                            {
                                // An unchecked exception raised while materializing is unwrapped,
                                // so the caller sees the underlying XPathException.
                                throw uxe.getXPathException();
                            }

                            // sibling holds where the current value sits inside its container; as
                            // the walk climbs, it is replaced by the container's own pedigree.
                            Pedigree sibling = pedigreeOf(selected);
                            LabeledItem container = sibling.getContainer();
                            GroundedValue groundedValue = updated;
                            // A later selection within the selected item (or the root) builds on its new value.
                            if (updated.getLength() == 1)
                            {
                                // The entry is keyed by the selected item's unlabelled subject, so
                                // a later selection inside it, whose pedigree names that original,
                                // finds this new value instead; results of any other length are
                                // not recorded.
                                MapUtils.Put<Item, Item>(replacement, ((LabeledItem)selected).getSubject(), updated.head());
                            }

                            // Rebuilds each level from the selected item's container up to the
                            // root. Example: root {a: [1, {b: 2}]}, selected {b: 2} at array key
                            // 2, action result {b: 3}; the array gets put(1, {b: 3}), giving [1,
                            // {b: 3}], then the root map gets put(a, that array), and the loop
                            // stops because the root has no container.
                            while (container != null)
                            {


                                Item updatedContainer = container;
                                // If an earlier selection already rebuilt this container, the put
                                // must apply to that newer version, or the earlier change would be
                                // lost.
                                if (replacement.ContainsKey(container.getSubject()))
                                {
                                    updatedContainer = MapUtils.Get<Item, Item>(replacement, container.getSubject());
                                }
                                if (updatedContainer is ArrayItem)
                                {
                                    // put returns a new array or map and leaves the container as
                                    // it was; the result becomes the value to insert at the next
                                    // level up.
                                    groundedValue = ((ArrayItem)updatedContainer).put(sibling.getIndex(), groundedValue);
                                }
                                else if (updatedContainer is MapItem)
                                {
                                    groundedValue = ((MapItem)updatedContainer).put(sibling.getKey(), groundedValue);
                                }
                                // Both the original subject and the version just modified now map
                                // to the latest value, so a later selection finds it whichever of
                                // the two its walk reaches.
                                MapUtils.Put<Item, Item>(replacement, container.getSubject(), (Item)groundedValue);
                                MapUtils.Put<Item, Item>(replacement, updatedContainer, (Item)groundedValue);

                                sibling = pedigreeOf(container);
                                container = sibling.getContainer();
                            }
                            // After the walk, groundedValue is the rebuilt root; when the selected
                            // item is the root itself, the loop does not run and the action's
                            // result becomes the new root.
                            root = (Item)groundedValue;
                        }

                        // With no selections, root is still the labelled wrapper made for this
                        // input, and that is what is appended.
                        Item resultRoot = root;
                        ((Receiver)output).append(resultRoot);

                    }
                    // All output has already been pushed to the receiver, so there is no tail call
                    // to return.
                    return null;
                };
            }
        }
    }
}
