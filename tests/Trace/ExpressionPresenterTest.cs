using System.IO;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.trace;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Trace
{
    public class ExpressionPresenterTest
    {
        [Fact]
        public void ExportsLetArithmeticAndLiteralsAsElementsWithRolesAndChecksum()
        {
            LetExpression let = new LetExpression();
            let.setVariableQName(new StructuredQName("", NamespaceUri.of("urn:v"), "x"));
            let.setSequence(Literal.makeLiteral(new Int64Value(2)));
            let.setAction(new ArithmeticExpression(new LocalVariableReference(let), OperatorSymbol.PLUS,
                Literal.makeLiteral(new StringValue("a"))));
            // The slot number is exported as the slot attribute of let.
            let.setSlotNumber(0);

            StringWriter sw = new StringWriter();
            ExpressionPresenter p = new ExpressionPresenter(new Configuration(), new StreamResult(sw), true);
            p.setDefaultNamespace(NamespaceUri.of("urn:export"));
            p.startElement("top");
            p.setChildRole("body");
            let.export(p);
            Assert.Equal(0, p.endElement());
            p.close();
            // Whitespace between tags is removed so the match does not depend on indentation.
            string xml = System.Text.RegularExpressions.Regex.Replace(sw.ToString(), @">\s+<", "><").Trim();
            // setChildRole puts role="body" on the next element. Integers export with their type
            // and strings as str. The trailing processing instruction carries an 8-hex-digit
            // checksum, matched by pattern.
            Assert.Matches("^<top xmlns=\"urn:export\"><let role=\"body\" var=\"Q\\{urn:v\\}x\" slot=\"0\">"
                + "<atomic val=\"2\" type=\"Q\\{http://www.w3.org/2001/XMLSchema\\}integer\"/>"
                + "<arithmetic op=\"\\+\"><varRef name=\"Q\\{urn:v\\}x\"/><str val=\"a\"/></arithmetic></let></top>"
                + "<\\?\u03A3 [0-9a-f]{8}\\?>$", xml);
        }
    }
}
