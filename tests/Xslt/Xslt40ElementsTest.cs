using System.IO;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Hej.tree.linked;
using Xunit;
using static Saxon.Tests.Xslt.XsltTestSupport;

namespace Saxon.Tests.Xslt
{
    /// <summary>xsl:select and xsl:switch, made (as the licensed factory makes them) for XSLT 4.0.</summary>
    public class Xslt40ElementsTest
    {
        /// <summary>
        /// Builds XSLSelect for code 202 and XSLSwitch for code 209; every other code goes to the
        /// base factory unchanged.
        /// </summary>
        private class Factory40 : StyleNodeFactory
        {
            public Factory40(Configuration config, Compilation compilation) : base(config, compilation) { }

            protected internal override StyleElement makeXSLElement(int f, NodeImpl parent) =>
                f == 202 ? new XSLSelect() : f == 209 ? new XSLSwitch() : base.makeXSLElement(f, parent);
        }

        /// <summary>
        /// Configuration whose stylesheet compilations use Factory40, so both 4.0 elements are
        /// recognised.
        /// </summary>
        private class Config40 : Configuration
        {
            public override StyleNodeFactory makeStyleNodeFactory(Compilation compilation) => new Factory40(this, compilation);
        }

        private static readonly Configuration Config4 = new Config40();

        /// <summary>
        /// Wraps body in a template matching the root and applies it to a fixed document whose
        /// three v elements hold "2", "x" and nothing. version is the XSLT version given to the
        /// compiler.
        /// </summary>
        private static string Run(string body, int version = 40)
        {
            CompilerInfo info = new CompilerInfo(Config4);
            info.setXsltVersion(version);
            PreparedStylesheet pss = Compilation.compileSingletonPackage(Config4, info, new StreamSource(new StringReader(
                "<xsl:stylesheet version='4.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:template match='/'>" + body +
                "</xsl:template></xsl:stylesheet>"), "file:///s.xsl"));
            return Transform((c, r) => c.applyTemplates(Doc("<d><v>2</v><v>x</v><v/></d>"), r), pss.newController());
        }

        [Fact]
        public void SelectEvaluatesItsTextContent()
        {
            // count(//v) is 3 and string(//v[2]) is "x". The two atomic values are written with
            // one space between them, so the newline in the element text never reaches the output.
            Assert.Equal("3 x", Run("<xsl:select> count(//v), \n string(//v[2]) </xsl:select>"));
            // Below 4.0 the element is rejected, with a message naming 4.0.
            Assert.Contains("4.0", Assert.ThrowsAny<XPathException>(() => Run("<xsl:select>1</xsl:select>", 30)).Message);
            // Content must be text only; a child instruction is an error.
            Assert.ThrowsAny<XPathException>(() => Run("<xsl:select><xsl:text/></xsl:select>"));
        }

        [Fact]
        public void SwitchChoosesTheFirstMatchingWhen()
        {
            // Per v: "2" matches the first when and "x" the second. The empty v gives "", which
            // matches no when, including the empty test, so otherwise writes "o".
            string sw = "<xsl:for-each select='//v'><xsl:switch select='.'><xsl:when test=\"'1', '2'\">a</xsl:when><xsl:when test=\"'x'\">b</xsl:when>" +
                "<xsl:when test='()'>e</xsl:when><xsl:otherwise>o</xsl:otherwise></xsl:switch></xsl:for-each>";
            Assert.Equal("abo", Run(sw));
            // An empty select matches a when whose test is empty. With no match and no otherwise,
            // the switch writes nothing, leaving only "-".
            Assert.Equal("e-", Run("<xsl:switch select='()'><xsl:when test='1'>1</xsl:when><xsl:when test='()'>e</xsl:when></xsl:switch>-" +
                "<xsl:switch select='7'><xsl:when test='1'>1</xsl:when></xsl:switch>"));
            // A switch with no when is an error.
            Assert.ThrowsAny<XPathException>(() => Run("<xsl:switch select='1'><xsl:otherwise/></xsl:switch>"));
            // A select yielding two items is an error.
            Assert.ThrowsAny<XPathException>(() => Run("<xsl:switch select='(1, 2)'><xsl:when test='1'/></xsl:switch>"));
        }
    }
}
