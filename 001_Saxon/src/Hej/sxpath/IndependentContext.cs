namespace Saxon.Hej.sxpath
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.functions;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.type;

    /// <summary>
    /// A static context for XPath expressions compiled on their own, outside any stylesheet or query:
    /// namespaces and variables are declared to it directly. The standard prefixes (xml, xs, xsi, fn,
    /// map, array, math, err) are bound from the start.
    /// </summary>
    public class IndependentContext : AbstractStaticContext
    {
        private NamespaceResolver namespaces;
        private readonly Dictionary<StructuredQName, XPathVariable> variables = new Dictionary<StructuredQName, XPathVariable>();
        private readonly List<XPathVariable> variableList = new List<XPathVariable>();
        private bool allowUndeclaredVariables;
        private ItemType requiredContextItemType = AnyItemType.INSTANCE;
        private expr.instruct.Executable executable;

        public IndependentContext(Configuration config) : base(config)
        {
            namespaces = NamespaceMap.emptyMap()
                .put("xml", NamespaceUri.XML)
                .put("xs", NamespaceUri.SCHEMA)
                .put("xsi", NamespaceUri.SCHEMA_INSTANCE)
                .put("fn", NamespaceUri.FN)
                .put("map", NamespaceUri.of(NamespaceConstant.MAP_FUNCTIONS))
                .put("array", NamespaceUri.of(NamespaceConstant.ARRAY_FUNCTIONS))
                .put("math", NamespaceUri.of(NamespaceConstant.MATH))
                .put("err", NamespaceUri.of(NamespaceConstant.ERR));
        }

        /// <summary>
        /// The executable that runs the expressions compiled here; unless one is set, an executable of this
        /// context's package and function library, made on first use.
        /// </summary>
        public virtual Executable getExecutable()
        {
            if (executable == null)
            {
                executable = new Executable(getConfiguration());
                executable.setTopLevelPackage(getPackageData());
                FunctionLibraryList libraries = new FunctionLibraryList();
                libraries.addFunctionLibrary(getFunctionLibrary());
                executable.setFunctionLibrary(libraries);
            }
            return executable;
        }

        public void setExecutable(Executable executable)
        {
            this.executable = executable;
        }

        /// <summary>Bind a prefix ("" for the default element namespace) for use in expressions.</summary>
        public void declareNamespace(string prefix, NamespaceUri uri)
        {
            if (prefix.Length == 0)
            {
                setDefaultElementNamespace(uri);
                return;
            }
            namespaces = NamespaceMap.fromNamespaceResolver(namespaces).put(prefix, uri);
        }

        /// <summary>Use the given resolver for all prefixes, replacing those declared so far.</summary>
        public void setNamespaceResolver(NamespaceResolver resolver)
        {
            namespaces = resolver;
        }

        /// <summary>Use the in-scope namespaces of an element (or of the document element), and its default namespace for element names.</summary>
        public void setNamespaces(NodeInfo node)
        {
            if (node.getNodeKind() != type.Type.ELEMENT)
            {
                node = (NodeInfo)node.iterateChildAxis(type.gnode.NodeKindType.ELEMENT).next() ?? node;
            }
            NamespaceMap map = node.getNodeKind() == type.Type.ELEMENT ? node.getAllNamespaces() : NamespaceMap.emptyMap();
            namespaces = map.put("xml", NamespaceUri.XML);
            setDefaultElementNamespace(map.getURIForPrefix("", true) ?? NamespaceUri.NULL);
        }

        public override NamespaceResolver getNamespaceResolver() => namespaces;

        /// <summary>Declare a variable, or return the one already declared with this name.</summary>
        public XPathVariable declareVariable(StructuredQName name)
        {
            if (variables.TryGetValue(name, out XPathVariable v))
            {
                return v;
            }
            v = XPathVariable.make(name);
            v.setSlotNumber(variableList.Count);
            variables[name] = v;
            variableList.Add(v);
            return v;
        }

        public XPathVariable declareVariable(NamespaceUri uri, string localName) => declareVariable(new StructuredQName("", uri, localName));

        /// <summary>The declared variables, in order of their slot numbers.</summary>
        public IList<XPathVariable> getDeclaredVariables() => variableList;

        /// <summary>Whether a reference to an undeclared variable declares it, rather than being an error (XPST0008).</summary>
        public void setAllowUndeclaredVariables(bool allow)
        {
            allowUndeclaredVariables = allow;
        }

        public override Expression bindVariable(StructuredQName qName)
        {
            if (!variables.TryGetValue(qName, out XPathVariable v))
            {
                if (!allowUndeclaredVariables)
                {
                    throw new trans.XPathException("Undeclared variable in XPath expression: $" + qName.getDisplayName(), "XPST0008").asStaticError();
                }
                v = declareVariable(qName);
            }
            return new LocalVariableReference(v);
        }

        /// <summary>A new slot manager holding one slot for each declared variable.</summary>
        public SlotManager getStackFrameMap()
        {
            SlotManager map = new SlotManager();
            foreach (XPathVariable v in variableList)
            {
                map.allocateSlotNumber(v.getVariableQName(), v);
            }
            return map;
        }

        /// <summary>The type the context item must have, if there is one.</summary>
        public ItemType getRequiredContextItemType() => requiredContextItemType;

        public void setRequiredContextItemType(ItemType type)
        {
            requiredContextItemType = type;
        }

        private bool contextItemParentless;

        /// <summary>True if the context item, when a node, is known to have no parent.</summary>
        public bool isContextItemParentless() => contextItemParentless;

        public void setContextItemParentless(bool parentless)
        {
            contextItemParentless = parentless;
        }
    }
}
