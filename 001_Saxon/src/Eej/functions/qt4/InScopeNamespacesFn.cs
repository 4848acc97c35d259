/*
 * Returns a map from each in-scope namespace prefix of a node to its namespace URI, with the xml
 * prefix always present; the empty sequence is returned when the node reports no namespace map.
 */
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4;

public class InScopeNamespacesFn : SystemFunction
{

    public override Saxon.Hej.om.Sequence call(XPathContext context, Saxon.Hej.om.Sequence[] arguments)
    {

        NamespaceMap bindings = ((NodeInfo)arguments[0].head()).getAllNamespaces();
        if (bindings == null)
        {
            return EmptySequence.INSTANCE;
        }

        var result = AbstractFixedMap.getBuilder(40);
        result.put(new StringValue("xml", BuiltInAtomicType.NCNAME), new AnyURIValue("http://www.w3.org/XML/1998/namespace"));

        foreach (NamespaceBinding b in bindings)
        {
            // The default namespace is keyed by a zero-length string of EMPTY_STRING_TYPE, and all
            // other prefixes by NCName-typed strings.
            StringValue key = b.getPrefix().Length == 0 ? EMPTY_STRING_TYPE.getInstance() : 
                                    new StringValue(b.getPrefix(), BuiltInAtomicType.NCNAME);
            result.put(key, new AnyURIValue(b.getNamespaceUri().toUnicodeString()));
        }
        
        return result.getCompletedMap();
    }

    public static readonly SingletonEnumType EMPTY_STRING_TYPE = new SingletonEnumType(EmptyUnicodeString.getInstance());
}
