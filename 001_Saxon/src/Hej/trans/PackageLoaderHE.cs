namespace Saxon.Hej.trans
{
    using System;
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.accum;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.functions;
    using Saxon.Hej.om;
    using Saxon.Hej.style;
    using Saxon.Hej.type;
    using Saxon.Hej.value;
    using Type = Saxon.Hej.type.Type;

    /// <summary>
    /// Rebuilds a package from its exported (SEF) form: each element of exported code is turned
    /// back into an expression by the reader registered for its name in eMap; editions register
    /// readers for the constructs they add. Work that needs the whole package (binding references
    /// to components) is queued as completion actions.
    /// </summary>
    public class PackageLoaderHE
    {
        /// <summary>Rebuilds the expression an exported element stands for.</summary>
        public delegate Expression ExpressionLoader(PackageLoaderHE loader, NodeInfo element);

        /// <summary>The readers of exported elements, by element name.</summary>
        public static readonly IDictionary<string, ExpressionLoader> eMap = new Dictionary<string, ExpressionLoader>();

        private readonly Configuration config;
        private readonly Stack<StylesheetPackage> packStack = new Stack<StylesheetPackage>();
        private StylesheetPackage topLevelPackage;

        /// <summary>Actions run once the whole package has been read.</summary>
        public readonly List<Action> completionActions = new List<Action>();

        public PackageLoaderHE(Configuration config)
        {
            this.config = config;
        }

        public Configuration getConfiguration() => config;

        /// <summary>The packages being read, the innermost (currently read) on top.</summary>
        public Stack<StylesheetPackage> getPackStack() => packStack;

        public StylesheetPackage getTopLevelPackage() => topLevelPackage;

        public void setTopLevelPackage(StylesheetPackage package)
        {
            topLevelPackage = package;
        }

        public void addCompletionAction(Action action)
        {
            completionActions.Add(action);
        }

        /// <summary>Run the completion actions queued while reading, in order.</summary>
        public void runCompletionActions()
        {
            foreach (Action a in completionActions)
            {
                a();
            }
            completionActions.Clear();
        }

        /// <summary>The package uses a feature of the professional edition: it loads only where that is licensed.</summary>
        public void needsPELicense(string feature)
        {
            config.checkLicensedFeature(Configuration.LicenseFeature.PROFESSIONAL_EDITION, feature, -1);
        }

        /// <summary>The package uses a feature of the enterprise edition: it loads only where that is licensed.</summary>
        public void needsEELicense(string feature)
        {
            config.checkLicensedFeature(Configuration.LicenseFeature.ENTERPRISE_XSLT, feature, -1);
        }

        /// <summary>The schema of the package being read; none in this edition.</summary>
        public virtual Schema getSchema() => null;

        /// <summary>The expression an exported element stands for, rebuilt by the reader registered for its name.</summary>
        public Expression loadExpression(NodeInfo element)
        {
            if (!eMap.TryGetValue(element.getLocalPart(), out ExpressionLoader reader))
            {
                throw new XPathException("Unknown element " + Err.wrap(element.getLocalPart()) + " in exported package");
            }
            return reader(this, element);
        }

        private static IEnumerable<NodeInfo> childElements(NodeInfo element)
        {
            foreach (NodeInfo child in element.children())
            {
                if (child.getNodeKind() == Type.ELEMENT)
                {
                    yield return child;
                }
            }
        }

        private Expression getNthChildExpression(NodeInfo element, int n)
        {
            foreach (NodeInfo child in childElements(element))
            {
                if (n-- == 0)
                {
                    return loadExpression(child);
                }
            }
            return null;
        }

        /// <summary>The expression of the first child element, or null if there is none.</summary>
        public Expression getFirstChildExpression(NodeInfo element) => getNthChildExpression(element, 0);

        public Expression getSecondChildExpression(NodeInfo element) => getNthChildExpression(element, 1);

        /// <summary>The expression of the child element whose role attribute is the given role, or null.</summary>
        public Expression getExpressionWithRole(NodeInfo element, string role)
        {
            foreach (NodeInfo child in childElements(element))
            {
                if (role == child.getAttributeValue(NamespaceUri.NULL, "role"))
                {
                    return loadExpression(child);
                }
            }
            return null;
        }

        /// <summary>The name held (as an EQName) in an attribute, or null if the attribute is absent.</summary>
        public StructuredQName getQNameAttribute(NodeInfo element, string name)
        {
            string value = element.getAttributeValue(NamespaceUri.NULL, name);
            return value == null ? null : StructuredQName.fromEQName40(value);
        }

        /// <summary>The integer value of an attribute, or int.MinValue if the attribute is absent.</summary>
        public int getIntegerAttribute(NodeInfo element, string name)
        {
            string value = element.getAttributeValue(NamespaceUri.NULL, name);
            return value == null ? int.MinValue : int.Parse(value, global::System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>The comparer written in exported code by AtomicComparer.save().</summary>
        public AtomicComparer makeAtomicComparer(string name, NodeInfo element)
        {
            if (name.StartsWith("DESC|"))
            {
                return new DescendingComparer(makeAtomicComparer(name.Substring(5), element));
            }
            if (name.StartsWith("GAC|"))
            {
                int version = packStack.Count > 0 && packStack.Peek().getHostLanguageVersion() >= 40 ? 40 : 31;
                return new GenericAtomicComparer(config.getCollation(name.Substring(4)), version, null);
            }
            switch (name)
            {
                case "NC11": return NumericComparer11.getInstance();
                case "QUNC": return new UntypedNumericComparer();
                default: throw new XPathException("Unknown comparer " + Err.wrap(name) + " in exported package");
            }
        }

        /// <summary>The operator written (in its XPath form) in the op attribute of exported code.</summary>
        public static OperatorSymbol getOperator(string name)
        {
            foreach (OperatorSymbol op in Enum.GetValues<OperatorSymbol>())
            {
                if (BinaryExpression.operatorName(op) == name)
                {
                    return op;
                }
            }
            throw new XPathException("Unknown operator " + Err.wrap(name) + " in exported package");
        }

        /// <summary>The namespaces written by ExpressionPresenter.getNamespacesAsString.</summary>
        public static NamespaceMap fromExportedNamespaces(string value)
        {
            NamespaceMap map = NamespaceMap.emptyMap();
            foreach (string pair in value.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string prefix = pair.Substring(0, eq);
                map = map.put(prefix == "#" ? "" : prefix, NamespaceUri.of(Uri.UnescapeDataString(pair.Substring(eq + 1))));
            }
            return map;
        }

        /// <summary>
        /// Note the accumulators (space-separated EQNames) an instruction applies to the documents it
        /// reads; they are bound to the package's accumulators once the package has been read.
        /// </summary>
        public static void processAccumulatorList(PackageLoaderHE loader, SourceDocument inst, string accumulatorNames)
        {
            if (accumulatorNames == null)
            {
                return;
            }
            loader.addCompletionAction(() =>
            {
                AccumulatorRegistry registry = loader.getTopLevelPackage().getAccumulatorRegistry();
                HashSet<Accumulator> accumulators = new HashSet<Accumulator>();
                foreach (string name in accumulatorNames.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                {
                    accumulators.Add(registry.getAccumulator(StructuredQName.fromEQName40(name)));
                }
                inst.setUsedAccumulators(accumulators);
            });
        }

        /// <summary>Read the namespaces of the schemas a package imports: a schema-aware package cannot run in this edition (XTSE1650).</summary>
        protected internal virtual void readSchemaNamespaces(NodeInfo packageElement)
        {
            if ("1" == packageElement.getAttributeValue(NamespaceUri.NULL, "schemaAware"))
            {
                throw new XPathException("The package was compiled schema-aware, which needs a schema-aware processor", "XTSE1650");
            }
        }

        /// <summary>Import the schema components embedded in a package (or the ones supplied for its roles); this edition has none to import.</summary>
        protected internal virtual void readSchemata(NodeInfo packageElement, IDictionary<string, Schema> usedSchemata)
        {
        }

        /// <summary>A new function object for a function with the exported flags.</summary>
        protected internal virtual UserFunction makeFunction(string flags) => new UserFunction();

        /// <summary>Add the vendor (extension) function library; this edition has none.</summary>
        protected internal virtual void addVendorFunctionLibrary(FunctionLibraryList targetList, Configuration config)
        {
        }

        /// <summary>A function of the EXPath binary module; not available in this edition (XPST0017).</summary>
        protected internal virtual SystemFunction makeEXPathBinaryFunction(StructuredQName qName, int arity) =>
            throw new XPathException("EXPath binary module function " + qName.getDisplayName() + "#" + arity + " is not available", "XPST0017");

        /// <summary>A function of the EXPath file module; not available in this edition (XPST0017).</summary>
        protected internal virtual SystemFunction makeEXPathFileFunction(StructuredQName qName, int arity) =>
            throw new XPathException("EXPath file module function " + qName.getDisplayName() + "#" + arity + " is not available", "XPST0017");

        /// <summary>
        /// Bind a reference to another component of the package to its target: a global variable
        /// reference is fixed up to the variable. True if the target is not in the package.
        /// </summary>
        protected internal virtual bool processComponentReference(StylesheetPackage pack, ComponentInvocation call)
        {
            Component target = pack.getComponent(call.getSymbolicName());
            if (target == null)
            {
                return true;
            }
            if (call is GlobalVariableReference gvr && target.getActor() is GlobalVariable gv)
            {
                gvr.fixup(gv);
            }
            return false;
        }
    }
}
