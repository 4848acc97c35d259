namespace Saxon.Hej.style
{
    using Saxon.Hej.om;
    using Saxon.Hej.pattern.qname;
    using Saxon.Hej.value;

    /// <summary>xsl:strip-space and xsl:preserve-space: which elements of source documents have their whitespace-only text nodes removed.</summary>
    public class XSLPreserveSpace : StyleElement
    {
        public override bool isDeclaration() => true;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                if (!(att.getNodeName().hasURI(NamespaceUri.NULL) && att.getNodeName().getLocalPart() == "elements"))
                {
                    checkUnknownAttribute(att.getNodeName());
                }
            }
            if (getAttributeValue(NamespaceUri.NULL, "elements") == null)
            {
                reportAbsence("elements");
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            checkTopLevel("XTSE0010", false);
            checkEmpty();
        }

        public override void compileDeclaration(Compilation compilation, ComponentDeclaration decl)
        {
            // One class serves both declarations; the local name decides which.
            bool preserve = getLocalPart() == "preserve-space";
            foreach (string t in Whitespace.trim(getAttributeValue(NamespaceUri.NULL, "elements") ?? "").Split((char[])null, global::System.StringSplitOptions.RemoveEmptyEntries))
            {
                QNameTest test;
                // -0.25 applies to *:local and prefix:*; the bare * lowers it to -0.5 and a full
                // element name raises it to 0.
                double priority = -0.25;
                if (t == "*")
                {
                    test = AnyQNameTest.getInstance();
                    priority = -0.5;
                }
                else if (t.StartsWith("*:"))
                {
                    test = new LocalQNameTest(t.Substring(2));
                }
                else if (t.EndsWith(":*"))
                {
                    // prefix:* does not use the default namespace; an undeclared prefix is
                    // reported and only that token is skipped.
                    NamespaceUri uri = getURIForPrefix(t.Substring(0, t.Length - 2), false);
                    if (uri == null)
                    {
                        compileError("Namespace prefix in " + t + " is not declared", "XTSE0280");
                        continue;
                    }
                    test = new NamespaceQNameTest(uri);
                }
                else
                {
                    StructuredQName qn;
                    try
                    {
                        // Unprefixed names take the xpath-default-namespace through the resolver
                        // below; a name that cannot be parsed is reported and skipped.
                        qn = StructuredQName.fromLexicalQName(t, true, 1, new NamespaceResolverWithDefault(this));
                    }
                    catch (trans.XPathException e)
                    {
                        compileError("Invalid element name " + t + ": " + e.Message, "XTSE0280");
                        continue;
                    }
                    test = new SpecificQNameTest(qn, getConfiguration().getNamePool());
                    priority = 0;
                }
                // Each token adds its own rule, carrying the declaration's import precedence and
                // its priority.
                getPackageData().addStripperRule(test, preserve, decl.getPrecedence(), priority);
            }
        }

        /// <summary>The element's namespaces, with the xpath-default-namespace as the default for unprefixed names.</summary>
        private sealed class NamespaceResolverWithDefault : NamespaceResolver
        {
            private readonly StyleElement element;

            internal NamespaceResolverWithDefault(StyleElement element)
            {
                this.element = element;
            }

            /// <summary>
            /// Only the empty prefix maps to the default XPath namespace, whatever useDefault says;
            /// prefixed lookups never use a default.
            /// </summary>
            public NamespaceUri getURIForPrefix(string prefix, bool useDefault) =>
                prefix.Length == 0 ? element.getDefaultXPathNamespace() : element.getURIForPrefix(prefix, false);

            public System.Collections.Generic.IEnumerator<string> iteratePrefixes() => element.getAllNamespaces().iteratePrefixes();
        }
    }
}
