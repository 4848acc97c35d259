namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:in-scope-prefixes: the prefixes of the element's in-scope namespaces, "xml" included and "" for a default namespace.</summary>
    public class InScopePrefixes : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            List<Item> prefixes = new List<Item>();
            IEnumerator<string> iter = ((NodeInfo)arguments[0].head()).getAllNamespaces().iteratePrefixes();
            while (iter.MoveNext())
            {
                prefixes.Add(new StringValue(iter.Current));
            }
            return SequenceExtent.makeSequenceExtent(prefixes);
        }
    }
}
