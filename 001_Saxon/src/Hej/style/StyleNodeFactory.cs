namespace Saxon.Hej.style
{
    using Saxon.Hej.@event;
    using Saxon.Hej.expr.accum;
    using Saxon.Hej.om;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.linked;
    using Saxon.Hej.type;

    /// <summary>
    /// Makes the nodes of a stylesheet tree: an element class for each XSLT element, literal
    /// result elements, user-defined data elements at the top level, and stand-ins for unknown
    /// XSLT elements and extension instructions (reported if they are used without fallback).
    /// </summary>
    public class StyleNodeFactory : NodeFactory
    {
        protected readonly Configuration config;
        private readonly Compilation compilation;

        public StyleNodeFactory(Configuration config, Compilation compilation)
        {
            this.config = config;
            this.compilation = compilation;
        }

        public Compilation getCompilation() => compilation;

        public virtual ElementImpl makeElementNode(NodeInfo parent, NodeName elementName, SchemaType elementType, bool isNilled,
            AttributeMap attlist, NamespaceMap namespaces, PipelineConfiguration pipe, Location location, int sequence)
        {
            NamespaceUri uri = elementName.getNamespaceUri();
            StyleElement e;
            bool unknownXslt = false;
            // The licence check applies only to non-XSLT elements at the top level of a module.
            string refusal = parent is XSLModuleRoot && !uri.Equals(NamespaceUri.XSLT) ? licenceRefusal(elementName) : null;
            // Everything under a data element or xsl:import-schema is data, whatever its
            // namespace. This is tested first, so XSLT names there are not built as instructions.
            if (parent is DataElement || parent is XSLImportSchema)
            {
                e = new DataElement();
            }
            else if (uri.Equals(NamespaceUri.XSLT))
            {
                int fp = StandardNames.getFingerprint(uri, elementName.getLocalPart());
                // A fingerprint of -1 means the name is not a standard name. A standard name that
                // is not an XSLT element also gives null. Both become an absent extension element
                // flagged as unknown.
                e = fp == -1 ? null : makeXSLElement(fp, (NodeImpl)parent);
                unknownXslt = e == null;
                e ??= new AbsentExtensionElement();
            }
            else
            {
                // Non-XSLT elements at the top level are user-defined data, and elsewhere they are
                // literal result elements. A refused element becomes an absent element that
                // carries the licence message.
                e = refusal != null ? new AbsentExtensionElement() : parent is XSLModuleRoot ? new DataElement() : new LiteralResultElement();
            }
            e.setCompilation(compilation);
            e.setNamespaceMap(namespaces);
            e.initialise(elementName, elementType, attlist, parent, sequence);
            e.setLocation(location.getSystemId(), location.getLineNumber(), location.getColumnNumber());
            // XSLT elements take the standard attributes unprefixed; all others take them in the
            // XSLT namespace.
            e.processStandardAttributes(uri.Equals(NamespaceUri.XSLT) ? NamespaceUri.NULL : NamespaceUri.XSLT);
            if (refusal != null)
            {
                // A licence refusal is reported even if a fallback is present.
                e.setValidationError(new XmlProcessingIncident(refusal), StyleElement.OnFailure.REPORT_ALWAYS);
            }
            else if (unknownXslt)
            {
                // In forwards-compatible mode an unknown XSLT element is an error only if it is
                // evaluated with no xsl:fallback child.
                e.setValidationError(new XmlProcessingIncident("Unknown XSLT element: " + elementName.getLocalPart(), "XTSE0010"),
                    e.forwardsCompatibleModeIsEnabled() ? StyleElement.OnFailure.REPORT_DYNAMICALLY_UNLESS_FALLBACK_AVAILABLE : StyleElement.OnFailure.REPORT_ALWAYS);
            }
            else if (e is LiteralResultElement && e.isExtensionNamespace(uri))
            {
                StyleElement absent = new AbsentExtensionElement();
                absent.setCompilation(compilation);
                absent.setNamespaceMap(namespaces);
                absent.initialise(elementName, elementType, attlist, parent, sequence);
                absent.setLocation(location.getSystemId(), location.getLineNumber(), location.getColumnNumber());
                absent.processStandardAttributes(NamespaceUri.XSLT);
                absent.setValidationError(new XmlProcessingIncident("Unknown extension instruction " + elementName.getDisplayName(), "XTDE1450"),
                    StyleElement.OnFailure.REPORT_DYNAMICALLY_UNLESS_FALLBACK_AVAILABLE);
                e = absent;
            }
            return e;
        }

        /// <summary>
        /// The licence message refusing a top-level extension element that the configuration has only with a licence
        /// (a licensed edition's factory would make it); null if the configuration has no such element.
        /// </summary>
        private string licenceRefusal(NodeName name)
        {
            if (!config.isExtensionElementAvailable(name.getStructuredQName()))
            {
                return null;
            }
            try
            {
                // This throws LicenseException when the feature is not licensed, and the
                // exception's message becomes the refusal.
                config.checkLicensedFeature(Configuration.LicenseFeature.PROFESSIONAL_EDITION, name.getDisplayName(), compilation.getPackageData().getLocalLicenseId());
                return null;
            }
            catch (LicenseException e)
            {
                return e.Message;
            }
        }

        public TextImpl makeTextNode(NodeInfo parent, UnicodeString content) => new TextImpl(content);

        /// <summary>The element object for an XSLT element, by the fingerprint of its name; null if there is no such element.</summary>
        protected internal virtual StyleElement makeXSLElement(int f, NodeImpl parent)
        {
            // Whether the parent is top level decides between global and local param and variable.
            // A null parent, as used by isElementAvailable, counts as local.
            bool topLevel = parent is XSLModuleRoot || parent is XSLOverride;
            switch (StandardNames.getStructuredQName(f).getLocalPart())
            {
                case "accept": return new XSLAccept();
                case "accumulator": return new XSLAccumulator();
                case "accumulator-rule": return new XSLAccumulatorRule();
                case "analyze-string": return new XSLAnalyzeString();
                case "apply-imports": return new XSLApplyImports();
                case "apply-templates": return new XSLApplyTemplates();
                case "assert": return new XSLAssert();
                case "attribute": return new XSLAttribute();
                case "attribute-set": return new XSLAttributeSet();
                case "break": return new XSLBreak();
                case "call-template": return new XSLCallTemplate();
                case "catch": return new XSLCatch();
                case "character-map": return new XSLCharacterMap();
                case "choose": return new XSLChoose();
                case "comment": return new XSLComment();
                case "context-item": return new XSLContextItem();
                case "copy": return new XSLCopy();
                case "copy-of": return new XSLCopyOf();
                case "decimal-format": return new XSLDecimalFormat();
                case "document": return new XSLDocument();
                case "element": return new XSLElement();
                case "evaluate": return new XSLEvaluate();
                case "expose": return new XSLExpose();
                case "fallback": return new XSLFallback();
                case "for-each": return new XSLForEach();
                case "for-each-group": return new XSLForEachGroup();
                case "fork": return new XSLFork();
                case "function": return new XSLFunction();
                case "global-context-item": return new XSLGlobalContextItem();
                case "if": return new XSLIf();
                case "import": return new XSLImport();
                case "import-schema": return new XSLImportSchema();
                case "include": return new XSLInclude();
                case "iterate": return new XSLIterate();
                case "key": return new XSLKey();
                case "map": return new XSLMap();
                case "map-entry": return new XSLMapEntry();
                case "matching-substring": return new XSLMatchingSubstring();
                case "merge": return new XSLMerge();
                case "merge-action": return new XSLMergeAction();
                case "merge-key": return new XSLMergeKey();
                case "merge-source": return new XSLMergeSource();
                case "message": return new XSLMessage();
                case "mode": return new XSLMode();
                case "namespace": return new XSLNamespace();
                case "namespace-alias": return new XSLNamespaceAlias();
                case "next-iteration": return new XSLNextIteration();
                case "next-match": return new XSLNextMatch();
                // Some elements share a class: non-matching-substring with matching-substring,
                // strip-space with preserve-space, and stylesheet and transform with package.
                case "non-matching-substring": return new XSLMatchingSubstring();
                case "number": return new XSLNumber();
                case "on-completion": return new XSLOnCompletion();
                case "on-empty": return new XSLOnEmpty();
                case "on-non-empty": return new XSLOnNonEmpty();
                case "otherwise": return new XSLOtherwise();
                case "override": return new XSLOverride();
                case "output": return new XSLOutput();
                case "output-character": return new XSLOutputCharacter();
                case "package": return new XSLPackage();
                case "param": return topLevel ? new XSLGlobalParam() : new XSLLocalParam();
                case "perform-sort": return new XSLPerformSort();
                case "preserve-space": return new XSLPreserveSpace();
                case "processing-instruction": return new XSLProcessingInstruction();
                case "result-document": return new XSLResultDocument();
                case "sequence": return new XSLSequence();
                case "sort": return new XSLSort();
                case "source-document": return new XSLSourceDocument();
                case "strip-space": return new XSLPreserveSpace();
                case "stylesheet": return new XSLPackage();
                case "template": return new XSLTemplate();
                case "text": return new XSLText();
                case "transform": return new XSLPackage();
                case "try": return new XSLTry();
                case "use-package": return new XSLUsePackage();
                case "value-of": return new XSLValueOf();
                case "variable": return topLevel ? new XSLGlobalVariable() : new XSLLocalVariable();
                case "when": return new XSLWhen();
                case "where-populated": return new XSLWherePopulated();
                case "with-param": return new XSLWithParam();
                default: return null;
            }
        }

        /// <summary>True if the element is available (element-available()): an XSLT element this processor implements, and an instruction if asked.</summary>
        public virtual bool isElementAvailable(NamespaceUri uri, string localName, bool instructionsOnly)
        {
            int fp = StandardNames.getFingerprint(uri, localName);
            // Names outside the XSLT namespace are never reported as available here.
            if (!uri.Equals(NamespaceUri.XSLT) || fp == -1)
            {
                return false;
            }
            // A throwaway element is built only to ask whether it is an instruction; a null parent
            // gives the local param and variable forms.
            StyleElement e = makeXSLElement(fp, null);
            return e != null && (!instructionsOnly || e.isInstruction());
        }

        public virtual AccumulatorRegistry makeAccumulatorManager() => new AccumulatorRegistry();

        /// <summary>The principal stylesheet module for the package element.</summary>
        public virtual PrincipalStylesheetModule newPrincipalModule(XSLPackage node) => new PrincipalStylesheetModule(node);
    }
}
