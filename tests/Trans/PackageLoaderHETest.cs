using System;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.om;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Trans
{
    public class PackageLoaderHETest
    {
        [Fact]
        public void ExportedFormsAreReadBack()
        {
            NamespaceMap map = NamespaceMap.emptyMap().put("", NamespaceUri.of("urn:d")).put("p", NamespaceUri.of("urn:a b"));
            // The URI is percent-encoded so ":" and spaces survive in the string. With false, the
            // default namespace is omitted, so only p is written.
            Assert.Equal("p=urn%3Aa%20b", ExpressionPresenter.getNamespacesAsString(map, false));
            // With true, the default namespace is included, and the string reads back to an equal
            // map.
            Assert.Equal(map, PackageLoaderHE.fromExportedNamespaces(ExpressionPresenter.getNamespacesAsString(map, true)));
            foreach (OperatorSymbol op in new[] { OperatorSymbol.EQUALS, OperatorSymbol.FLE, OperatorSymbol.IDIV, OperatorSymbol.PRECEDES })
            {
                // Each operator's exported name must map back to the same symbol.
                Assert.Equal(op, PackageLoaderHE.getOperator(BinaryExpression.operatorName(op)));
            }
            PackageLoaderHE loader = new PackageLoaderHE(new Configuration());
            // "DESC|NC11" yields a descending comparer. An unrecognised code throws.
            Assert.IsType<DescendingComparer>(loader.makeAtomicComparer("DESC|NC11", null));
            Assert.Throws<XPathException>(() => loader.makeAtomicComparer("XYZ", null));
            Assert.ThrowsAny<Exception>(() => loader.needsEELicense("streaming"));
        }

        [Fact]
        public void ElementsAreRebuiltByTheirRegisteredReaders()
        {
            // eMap is static, so this reader stays registered for every later loader. Elements are
            // matched to readers by name.
            PackageLoaderHE.eMap["testInt"] = (l, e) => Literal.makeLiteral(Int64Value.makeIntegerValue(l.getIntegerAttribute(e, "val")));
            NodeInfo doc = Saxon.Tests.Sxpath.XPathEvaluatorTest.Doc("<pair><testInt val='1'/><testInt role='second' val='2'/><other/></pair>");
            NodeInfo pair = (NodeInfo)doc.iterateChildAxis(null).next();
            PackageLoaderHE loader = new PackageLoaderHE(new Configuration());
            Assert.Equal("1", ((Literal)loader.getFirstChildExpression(pair)).getGroundedValue().getStringValue());
            Assert.Equal("2", ((Literal)loader.getExpressionWithRole(pair, "second")).getGroundedValue().getStringValue());
            // A role no child carries gives null, not an exception.
            Assert.Null(loader.getExpressionWithRole(pair, "third"));
            SequenceIterator kids = pair.iterateChildAxis(null);
            kids.next();
            kids.next();
            // The third child, <other/>, has no registered reader.
            Assert.Throws<XPathException>(() => loader.loadExpression((NodeInfo)kids.next()));
        }
    }
}
