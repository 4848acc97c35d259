/*
 * Returns a map view over a range key defined in the stylesheet. The key is named by the first
 * argument and indexed over the document of the node given in the second. The optional third and
 * fourth arguments give string bounds on the view. The key definition must use codepoint
 * collation, be declared as a range key, and have string-typed values. Only then is its index
 * obtained and its underlying sorted dictionary handed to RangeKey.
 */
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.trans;
using Evaluate = Saxon.Eej.functions.extfn.Evaluate;

namespace Saxon.Eej.functions.extfn
{
    public class KeyMap : SystemFunction
    {
        /**
		 * Evaluate the extension function.
		 */

        public override MapItem call(XPathContext context, Sequence[] arguments)
        {
            string keyName = arguments[0].head().getStringValue();
            NodeInfo doc = (NodeInfo)arguments[1].head();
            Item min = arguments[2].head();
            Item max = arguments[3].head();
            // An empty min or max argument leaves that bound null, so the range is open at that
            // end.
            UnicodeString start = min == null ? null : min.getUnicodeStringValue();
            UnicodeString end = max == null ? null : max.getUnicodeStringValue();

            TypeHierarchy th = context.getConfiguration().getTypeHierarchy();

            StructuredQName qKeyName = StructuredQName.fromLexicalQName(keyName, false, 2, getRetainedStaticContext());

            KeyManager keyManager = getRetainedStaticContext().getPackageData().getKeyManager();
            KeyDefinitionSet kds = keyManager.getKeyDefinitionSet(qKeyName);
            if (kds == null)
            {
                throw new XPathException("Key definition " + keyName + " not found");
            }
            checkKeyDefinition(th, kds, keyName);

            KeyIndex index = keyManager.obtainIndex(kds, doc.getTreeInfo(), context);

            // The double cast relies on the index's underlying map really being a SortedDictionary
            // keyed by AtomicMatchKey. Otherwise an InvalidCastException is thrown here.
            return new RangeKey(start, end, (SortedDictionary<AtomicMatchKey, object>)(object)index.getUnderlyingMap());
        }

        private static void checkKeyDefinition(TypeHierarchy th, KeyDefinitionSet kds, string keyName)
        {
            // A key set with no collation name passes, just as an explicit codepoint collation
            // does.
            if (!(kds.getCollationName() == null || kds.getCollationName().Equals(NamespaceConstant.CODEPOINT_COLLATION_URI)))
            {
                throw new XPathException("Key definition " + keyName + " does not use codepoint collation");
            }
            if (!kds.isRangeKey())
            {
                throw new XPathException("Key definition " + keyName + " is not defined as a range key");
            }
            foreach (KeyDefinition kd in kds.getKeyDefinitions())
            {
                var t = kd.getUse().getItemType();
                // Each definition's use expression must have an item type of untypedAtomic,
                // string, or a subtype of string. A single non-string definition rejects the whole
                // key.
                if (t != BuiltInAtomicType.UNTYPED_ATOMIC && t != BuiltInAtomicType.STRING && !th.isSubType(t, BuiltInAtomicType.STRING))
                {
                    throw new XPathException("Key definition " + keyName + " has non-string key values");
                }
            }
        }

    }
}
