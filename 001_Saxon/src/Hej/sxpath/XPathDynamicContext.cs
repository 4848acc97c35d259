namespace Saxon.Hej.sxpath
{
    using Saxon.Hej.expr;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// The dynamic context for one evaluation of an <see cref="XPathExpression"/>: the context item and the
    /// values of the declared variables, held in the stack frame of the underlying XPath context.
    /// </summary>
    public class XPathDynamicContext
    {
        private readonly ItemType contextItemType;
        private readonly XPathContextMajor contextObject;
        private readonly SlotManager stackFrameMap;

        public XPathDynamicContext(ItemType contextItemType, XPathContextMajor contextObject, SlotManager stackFrameMap)
        {
            this.contextItemType = contextItemType;
            this.contextObject = contextObject;
            this.stackFrameMap = stackFrameMap;
        }

        /// <summary>Set the context item (null for none); it must have the type the static context requires (XPTY0004).</summary>
        public void setContextItem(Item item)
        {
            if (item == null)
            {
                contextObject.setCurrentIterator(null);
                return;
            }
            if (!contextItemType.matches(item))
            {
                throw new XPathException("The supplied context item does not match the required context item type " + contextItemType, "XPTY0004");
            }
            contextObject.setCurrentIterator(new ManualIterator(item));
        }

        public Item getContextItem() => contextObject.getContextItem();

        /// <summary>Set the value of a variable declared in the static context; it must match the declared type (XPTY0004).</summary>
        public void setVariable(XPathVariable variable, Sequence value)
        {
            int slot = variable.getLocalSlotNumber();
            StructuredQName name = variable.getVariableQName();
            if (slot >= stackFrameMap.getNumberOfVariables() || !name.Equals(stackFrameMap.getVariableMap()[slot]))
            {
                throw new XPathException("Variable $" + name.getDisplayName() + " was not declared when the expression was compiled");
            }
            GroundedValue v = value.materialize();
            if (!variable.getRequiredType().matches(v, contextObject.getConfiguration().getTypeHierarchy()))
            {
                throw new XPathException("The value supplied for $" + name.getDisplayName() + " does not match its declared type "
                    + variable.getRequiredType(), "XPTY0004").asTypeError();
            }
            contextObject.setLocalVariable(slot, v);
        }

        /// <summary>The XPath context that evaluation uses.</summary>
        public XPathContextMajor getXPathContextObject() => contextObject;

        /// <summary>Set the resolver used for doc() and other resources in this evaluation.</summary>
        public void setResourceResolver(JJ_ResourceResolver resolver) => contextObject.getController().setResourceResolver(resolver);

        /// <summary>Set the finder used for collection() in this evaluation.</summary>
        public void setCollectionFinder(CollectionFinder finder) => contextObject.getController().setCollectionFinder(finder);

        public ErrorReporter getErrorReporter() => contextObject.getController().getErrorReporter();

        /// <summary>Report XPDY0002 for the first of the declared variables that has no value.</summary>
        internal void checkExternalVariables(int numberOfExternalVariables)
        {
            for (int i = 0; i < numberOfExternalVariables; i++)
            {
                if (contextObject.evaluateLocalVariable(i) == null)
                {
                    throw new XPathException("No value has been supplied for variable $" + stackFrameMap.getVariableMap()[i].getDisplayName(), "XPDY0002");
                }
            }
        }
    }
}
