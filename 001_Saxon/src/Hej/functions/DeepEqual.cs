namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.lib;
    using Saxon.Hej.ma.arrays;
    using Saxon.Hej.ma.map;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;
    using Type = Saxon.Hej.type.Type;
    using KeyValuePair = Saxon.Hej.ma.map.KeyValuePair;

    /// <summary>
    /// fn:deep-equal($input1, $input2): whether the sequences have the same length and their items are
    /// pairwise deep-equal, strings being compared under the function's collation. By the rules of XPath
    /// 3.1, or, for the 4.0 function (<see cref="makeDeepEqual"/>), of 4.0 with its third argument a
    /// collation name or an options map.
    /// </summary>
    public class DeepEqual : CollatingFunctionFixed
    {
        /// <summary>
        /// This is 31 unless makeDeepEqual sets it. At 40 or above, call reads a third argument.
        /// </summary>
        private int version = 31;

        public override string getStreamerName() => "DeepEqual";

        /// <summary>The factory of the deep-equal function of a language version (40: with an options argument).</summary>
        public static Ejava.util.function.Supplier<SystemFunction> makeDeepEqual(int version) => () => new DeepEqual { version = version };

        /// <summary>The options of the comparison; those of 4.0 that are supported, with their defaults.</summary>
        public class DeepEqualOptions
        {
            public readonly StringCollator collator;
            /// <summary>31: function items other than maps and arrays cannot be compared; 40: they are equal if they are the same function.</summary>
            public readonly int version = 31;
            public readonly bool comments, processingInstructions, namespacePrefixes, inScopeNamespaces, ordered = true;
            /// <summary>preserve, strip (whitespace-only text nodes ignored) or normalize (also text compared after normalize-space).</summary>
            public readonly string whitespace = "preserve";
            /// <summary>A function deciding whether two items are equal (returning empty to leave it to the default rules), or null.</summary>
            public readonly FunctionItem itemsEqual;

            /// <summary>
            /// These options are the 3.1 defaults: ordered, whitespace preserved, no comments,
            /// processing instructions or namespace checks, and version 31.
            /// </summary>
            public DeepEqualOptions(StringCollator collator)
            {
                this.collator = collator;
            }

            /// <summary>The options given in a 4.0 options map; the collation defaults to the codepoint collation.</summary>
            public DeepEqualOptions(MapItem options, XPathContext context, int version)
                : this(options, context, version, CodepointCollator.getInstance())
            {
            }

            internal DeepEqualOptions(MapItem options, XPathContext context, int version, StringCollator defaultCollator)
            {
                // Options from a map always follow the 4.0 rules. The version parameter is used
                // only to choose how the map is checked.
                this.version = 40;
                IDictionary<string, GroundedValue> o = OPTIONS.processSuppliedOptions(options, context, version);
                collator = defaultCollator;
                // An empty collation option keeps the default collator. A name the configuration
                // does not know raises FOCH0002.
                if (o.TryGetValue("collation", out GroundedValue c) && c.head() != null)
                {
                    collator = context.getConfiguration().getCollation(c.getStringValue())
                        ?? throw new XPathException("Unknown collation " + c.getStringValue(), "FOCH0002", context);
                }
                // Both flag and the whitespace indexer expect the processed map to hold every
                // option that has a default in makeOptions.
                comments = flag(o, "comments");
                processingInstructions = flag(o, "processing-instructions");
                namespacePrefixes = flag(o, "namespace-prefixes");
                inScopeNamespaces = flag(o, "in-scope-namespaces");
                ordered = flag(o, "ordered");
                whitespace = o["whitespace"].getStringValue();
                if (whitespace != "preserve" && whitespace != "strip" && whitespace != "normalize")
                {
                    throw new XPathException("Invalid whitespace option for deep-equal(): " + whitespace, "FOJS0005", context);
                }
                // An empty items-equal option leaves itemsEqual null, so the default rules apply.
                itemsEqual = o.TryGetValue("items-equal", out GroundedValue f) ? f.head() as FunctionItem : null;
            }

            private static bool flag(IDictionary<string, GroundedValue> o, string name) => ((BooleanValue)o[name].head()).getBooleanValue();

            private static readonly OptionsParameter OPTIONS = makeOptions();

            private static OptionsParameter makeOptions()
            {
                OptionsParameter op = new OptionsParameter(40);
                op.addAllowedOption("collation", SequenceType.OPTIONAL_STRING);
                foreach (string name in new[] { "comments", "processing-instructions", "namespace-prefixes", "in-scope-namespaces" })
                {
                    op.addAllowedOption(name, SequenceType.SINGLE_BOOLEAN, BooleanValue.FALSE);
                }
                op.addAllowedOption("ordered", SequenceType.SINGLE_BOOLEAN, BooleanValue.TRUE);
                op.addAllowedOption("whitespace", SequenceType.SINGLE_STRING, new StringValue("preserve"));
                op.addAllowedOption("items-equal", SequenceType.makeSequenceType(new SpecificFunctionType(
                    new[] { SequenceType.SINGLE_ITEM, SequenceType.SINGLE_ITEM }, SequenceType.OPTIONAL_BOOLEAN), StaticProperty.ALLOWS_ZERO_OR_ONE));
                return op;
            }
        }

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            DeepEqualOptions options = new DeepEqualOptions(getStringCollator());
            if (version >= 40)
            {
                Item third = arguments.Length > 2 ? arguments[2].head() : null;
                // A map as the third argument gives the options, with the function's collation as
                // the default. Any other third argument, or none, is taken as the collation, and
                // all other options keep their 4.0 defaults.
                options = third is MapItem map ? new DeepEqualOptions(map, context, 40, getStringCollator())
                    : new DeepEqualOptions(EmptyMap.INSTANCE_40, context, 40, collatorArgument(arguments, 2, context));
            }
            return BooleanValue.get(deepEqual(arguments[0].iterate(), arguments[1].iterate(), context, options));
        }

        /// <summary>Whether the two sequences are deep-equal; by 3.1 rules, FOTY0015 if either holds a function that is not a map or array.</summary>
        public static bool deepEqual(SequenceIterator op1, SequenceIterator op2, XPathContext context, DeepEqualOptions options) =>
            new Matcher(options, context).sequencesEqual(op1, op2);

        /// <summary>One comparison: the options, with the atomic comparer and context they need.</summary>
        private class Matcher
        {
            private readonly DeepEqualOptions o;
            private readonly XPathContext context;
            private readonly GenericAtomicComparer comparer;

            internal Matcher(DeepEqualOptions options, XPathContext context)
            {
                o = options;
                this.context = context;
                comparer = new GenericAtomicComparer(options.collator, options.version, context);
            }

            internal bool sequencesEqual(SequenceIterator op1, SequenceIterator op2)
            {
                // For an unordered comparison, each item of op1 removes the first equal item still
                // left in op2. The sequences are equal only if nothing is left over. For example,
                // (1, 1, 2) against (1, 2, 2) fails at the second 1.
                if (!o.ordered)
                {
                    // The second sequence is fully read first, because it is searched again for
                    // every item of op1.
                    List<Item> rest = new List<Item>(SequenceTool.toGroundedValue(op2).asIterable());
                    for (Item a; (a = op1.next()) != null;)
                    {
                        int i = rest.FindIndex(b => itemsEqual(a, b));
                        if (i < 0)
                        {
                            return false;
                        }
                        rest.RemoveAt(i);
                    }
                    return rest.Count == 0;
                }
                // The two sequences are read in step, and the first difference stops the loop. If
                // one runs out first, the pair is null against an item, which makes the result
                // false.
                for (Item a = op1.next(), b = op2.next(); a != null || b != null; a = op1.next(), b = op2.next())
                {
                    if (a == null || b == null || !itemsEqual(a, b))
                    {
                        return false;
                    }
                }
                return true;
            }

            private bool itemsEqual(Item a, Item b)
            {
                // The user's function decides only when it returns a boolean. An empty result
                // falls through to the standard rules.
                if (o.itemsEqual != null && SystemFunction.dynamicCall(o.itemsEqual, context, new Sequence[] { a, b }).head() is BooleanValue decided)
                {
                    return decided.getBooleanValue();
                }
                // Maps and arrays are function items too, but they are compared by content below,
                // so they are excluded here.
                bool plainA = a is FunctionItem && !(a is MapItem || a is ArrayItem), plainB = b is FunctionItem && !(b is MapItem || b is ArrayItem);
                if (plainA || plainB)
                {
                    if (o.version < 40)
                    {
                        throw new XPathException("deep-equal() cannot compare function items", "FOTY0015");
                    }
                    // Under 4.0, a plain function compared with a map, an array or a non-function
                    // item is simply unequal.
                    return plainA && plainB && ((FunctionItem)a).deepEqual40((FunctionItem)b, context, o);
                }
                if (a is AtomicValue va && b is AtomicValue vb)
                {
                    return atomicEqual(va, vb);
                }
                if (a is MapItem ma && b is MapItem mb)
                {
                    // Equal sizes plus a matching value for every key of ma means mb has no extra
                    // keys.
                    if (ma.size() != mb.size())
                    {
                        return false;
                    }
                    foreach (KeyValuePair pair in ma.keyValuePairs())
                    {
                        GroundedValue other = mb.get(pair.key);
                        // Entry values are sequences, so they are compared with the full sequence
                        // rules, including the ordered option.
                        if (other == null || !sequencesEqual(pair.value.iterate(), other.iterate()))
                        {
                            return false;
                        }
                    }
                    return true;
                }
                if (a is ArrayItem aa && b is ArrayItem ab)
                {
                    if (aa.arrayLength() != ab.arrayLength())
                    {
                        return false;
                    }
                    for (int i = 0; i < aa.arrayLength(); i++)
                    {
                        if (!sequencesEqual(aa.get(i).iterate(), ab.get(i).iterate()))
                        {
                            return false;
                        }
                    }
                    return true;
                }
                return a is NodeInfo na && b is NodeInfo nb && nodesEqual(na, nb);
            }

            /// <summary>Atomic values are deep-equal if eq holds, or both are NaN; values that cannot be compared are not.</summary>
            private bool atomicEqual(AtomicValue a, AtomicValue b)
            {
                // NaN is checked first because eq would report it unequal to itself.
                if (a.isNaN() && b.isNaN())
                {
                    return true;
                }
                try
                {
                    return comparer.comparesEqual(a, b);
                }
                catch (XPathException)
                {
                    return false;
                }
            }

            private bool nodesEqual(NodeInfo a, NodeInfo b)
            {
                int kind = a.getNodeKind();
                if (kind != b.getNodeKind())
                {
                    return false;
                }
                switch (kind)
                {
                    case Type.DOCUMENT:
                        return childrenEqual(a, b);
                    case Type.ELEMENT:
                        // In-scope namespaces are compared only when the option asks for them.
                        if (!sameName(a, b) || a.isNilled() != b.isNilled() || !attributesEqual(a, b)
                            || o.inScopeNamespaces && !a.getAllNamespaces().Equals(b.getAllNamespaces()))
                        {
                            return false;
                        }
                        SchemaType type = a.getSchemaType();
                        // Simple types and simple content are compared by their typed values. For
                        // example, an element typed xs:decimal holding 1.0 equals one holding 1.
                        if (type.isSimpleType() || type is ComplexType ct && ct.isSimpleContent())
                        {
                            return sequencesEqual(a.atomize().iterate(), b.atomize().iterate());
                        }
                        return childrenEqual(a, b);
                    case Type.ATTRIBUTE:
                        return sameName(a, b) && sequencesEqual(a.atomize().iterate(), b.atomize().iterate());
                    case Type.NAMESPACE:
                        // A namespace node's local part is its prefix, and both prefix and URI are
                        // compared exactly, without the collation.
                        return a.getLocalPart() == b.getLocalPart() && a.getStringValue() == b.getStringValue();
                    case Type.PROCESSING_INSTRUCTION:
                        return a.getLocalPart() == b.getLocalPart() && o.collator.comparesEqual(a.getUnicodeStringValue(), b.getUnicodeStringValue());
                    // With "normalize", text nodes are compared after collapsing whitespace, so "a
                    // b" equals " a b ".
                    case Type.TEXT when o.whitespace == "normalize":
                        return o.collator.comparesEqual(Whitespace.collapseWhitespace(a.getUnicodeStringValue()), Whitespace.collapseWhitespace(b.getUnicodeStringValue()));
                    default:
                        // Text and comment nodes reach this case and are compared under the
                        // collation.
                        return o.collator.comparesEqual(a.getUnicodeStringValue(), b.getUnicodeStringValue());
                }
            }

            private bool childrenEqual(NodeInfo p, NodeInfo q)
            {
                IEnumerator<NodeInfo> a = significantChildren(p).GetEnumerator(), b = significantChildren(q).GetEnumerator();
                while (true)
                {
                    bool moreA = a.MoveNext(), moreB = b.MoveNext();
                    if (!moreA || !moreB)
                    {
                        // The two parents are equal only if both run out of significant children
                        // at the same time.
                        return moreA == moreB;
                    }
                    if (!nodesEqual(a.Current, b.Current))
                    {
                        return false;
                    }
                }
            }

            /// <summary>
            /// Prefixes count only under the namespace-prefixes option; otherwise p:a and q:a with
            /// the same URI match.
            /// </summary>
            private bool sameName(NodeInfo a, NodeInfo b) => a.getLocalPart() == b.getLocalPart() && a.getNamespaceUri().Equals(b.getNamespaceUri())
                && (!o.namespacePrefixes || a.getPrefix() == b.getPrefix());

            private bool attributesEqual(NodeInfo a, NodeInfo b)
            {
                AttributeMap atts = a.attributes();
                // Equal counts, plus a same-named match in b for each attribute of a, pair the
                // attributes one to one, because names are unique within an element.
                if (atts.size() != b.attributes().size())
                {
                    return false;
                }
                SequenceIterator iter = a.iterateAttributeAxis(null);
                for (NodeInfo att; (att = (NodeInfo)iter.next()) != null;)
                {
                    SequenceIterator match = b.iterateAttributeAxis(NodePredicateLambda.of(n => sameName((NodeInfo)n, att)));
                    if (!(match.next() is NodeInfo other) || !nodesEqual(att, other))
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>The children compared: comments and processing instructions only if the options say so, whitespace text unless stripped.</summary>
            private IEnumerable<NodeInfo> significantChildren(NodeInfo parent)
            {
                foreach (NodeInfo child in parent.children())
                {
                    int kind = child.getNodeKind();
                    // Whitespace-only text nodes are skipped under "strip" and "normalize", and
                    // kept only under "preserve".
                    if ((kind != Type.COMMENT || o.comments) && (kind != Type.PROCESSING_INSTRUCTION || o.processingInstructions)
                        && (kind != Type.TEXT || o.whitespace == "preserve" || !Whitespace.isAllWhite(child.getUnicodeStringValue())))
                    {
                        yield return child;
                    }
                }
            }
        }
    }
}
