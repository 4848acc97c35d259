using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions.registry;
using Saxon.Hej.om;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Tests.Functions
{
    /// <summary>Calls fn: functions as the 3.1 function set makes them, bound to a static context with a base URI.</summary>
    internal static class FnCalls
    {
        private class Env : AbstractStaticContext
        {
            public Env(Configuration config) : base(config)
            {
                setBaseURI("http://example.com/dir/doc.xml");
            }

            public override NamespaceResolver getNamespaceResolver() => NamespaceMap.emptyMap();
        }

        internal static readonly Configuration Config = new Configuration();
        internal static readonly AbstractStaticContext StaticEnv = new Env(Config);
        internal static readonly XPathContext Context = new Controller(Config).newXPathContext();

        /// <summary>Calls the function; arguments are strings, longs, doubles, bools, items, sequences, or null for the empty sequence.</summary>
        internal static Sequence Call(string name, params object[] args) => CallIn(Context, name, args);

        internal static Sequence CallIn(XPathContext context, string name, params object[] args)
        {
            args ??= new object[] { null };
            Sequence[] values = new Sequence[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                values[i] = args[i] switch
                {
                    null => EmptySequence.getInstance(),
                    string s => new StringValue(s),
                    long l => Int64Value.makeIntegerValue(l),
                    int n => Int64Value.makeIntegerValue(n),
                    double d => new DoubleValue(d),
                    bool b => BooleanValue.get(b),
                    _ => (Sequence)args[i]
                };
            }
            FunctionItem f = XPath31FunctionSet.getInstance().getFunctionItem(new SymbolicName.F(new StructuredQName("fn", NamespaceUri.FN, name), args.Length), StaticEnv);
            return f.call(context, values);
        }

        /// <summary>The string values of the result, joined by "|"; "()" for an empty result.</summary>
        internal static string Fn(string name, params object[] args)
        {
            List<string> items = new List<string>();
            SequenceIterator iter = Call(name, args).iterate();
            for (Item item; (item = iter.next()) != null;)
            {
                items.Add(item.getStringValue());
            }
            return items.Count == 0 ? "()" : string.Join("|", items);
        }

        /// <summary>The error code of the XPathException the call throws.</summary>
        internal static string Error(string name, params object[] args)
        {
            try
            {
                Call(name, args).materialize();
            }
            catch (XPathException e)
            {
                return e.getErrorCodeQName().getLocalPart();
            }
            return "no error";
        }
    }
}
