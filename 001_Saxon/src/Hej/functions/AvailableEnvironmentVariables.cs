namespace Saxon.Hej.functions
{
    using System.Collections;
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>fn:available-environment-variables(): the names of the process's environment variables.</summary>
    public class AvailableEnvironmentVariables : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            List<Item> names = new List<Item>();
            // Only the names are returned, in the order the environment dictionary yields them.
            foreach (DictionaryEntry e in System.Environment.GetEnvironmentVariables())
            {
                names.Add(new StringValue((string)e.Key));
            }
            return SequenceExtent.makeSequenceExtent(names);
        }
    }
}
