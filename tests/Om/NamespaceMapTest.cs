using System.Collections.Generic;
using System.Linq;
using Saxon.Hej.om;
using Xunit;

namespace Saxon.Tests.Om
{
    public class NamespaceMapTest
    {
        private static readonly NamespaceUri U = NamespaceUri.of("http://example.com/u");
        private static readonly NamespaceUri V = NamespaceUri.of("http://example.com/v");

        [Fact]
        public void BindsReplacesAndUnbindsWithoutChangingTheOriginal()
        {
            NamespaceMap m = NamespaceMap.emptyMap().put("q", U).put("", V).put("a", U);
            // Prefixes come back sorted, and xml is always included.
            Assert.Equal(new[] { "", "a", "q", "xml" }, Prefixes(m));
            // Enumerating bindings leaves out the implicit xml binding.
            Assert.Equal(new[] { "=" + V, "a=" + U, "q=" + U }, m.Select(b => b.ToString()));

            NamespaceMap replaced = m.put("q", V);
            Assert.Same(V, replaced.getNamespaceUri("q"));
            Assert.Same(U, m.getNamespaceUri("q"));

            // Binding "" to NULL undeclares the default: getNamespaceUri gives null, while
            // getURIForPrefix with the default in use gives NULL.
            NamespaceMap undeclared = m.bind("", NamespaceUri.NULL);
            Assert.Null(undeclared.getNamespaceUri(""));
            Assert.Same(NamespaceUri.NULL, undeclared.getURIForPrefix("", true));
            Assert.Same(V, m.getURIForPrefix("", true));
            // With the default not in use, "" resolves to NULL even though V is bound.
            Assert.Same(NamespaceUri.NULL, m.getURIForPrefix("", false));
            Assert.Null(m.getURIForPrefix("zz", true));
            Assert.Equal(new[] { "", "a", "xml" }, Prefixes(m.remove("q")));

            Assert.Same(NamespaceUri.XML, m.getURIForPrefix("xml", false));
            // The xml prefix cannot be rebound, so put returns the same map.
            Assert.Same(m, m.put("xml", U));
            // Equality goes by bindings, so a map rebuilt through any resolver equals the source
            // map.
            Assert.Equal(m, NamespaceMap.fromNamespaceResolver(new Resolver(m)));
            // The order of building does not matter for equality.
            Assert.Equal(m.remove("a"), NamespaceMap.of("q", U).bind("", V));
        }

        private static IEnumerable<string> Prefixes(NamespaceResolver r)
        {
            List<string> list = new List<string>();
            IEnumerator<string> it = r.iteratePrefixes();
            while (it.MoveNext())
            {
                list.Add(it.Current);
            }
            return list;
        }

        /// <summary>
        /// Wrapping hides the concrete map type, so fromNamespaceResolver has to work through the
        /// interface alone.
        /// </summary>
        private class Resolver : NamespaceResolver
        {
            private readonly NamespaceResolver inner;

            public Resolver(NamespaceResolver inner)
            {
                this.inner = inner;
            }

            public NamespaceUri getURIForPrefix(string prefix, bool useDefault) => inner.getURIForPrefix(prefix, useDefault);

            public IEnumerator<string> iteratePrefixes() => inner.iteratePrefixes();
        }
    }
}
