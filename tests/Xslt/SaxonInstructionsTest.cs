using System.Linq;
using Saxon.Eej.expr;
using Saxon.Eej.xsltextn.instruct;
using Saxon.Eej.xsltextn.style;
using Saxon.Hej.expr;
using Saxon.Hej.@event;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.tree.iter;
using Saxon.Hej.om;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Xunit;
using static Saxon.Tests.Xslt.XsltTestSupport;

namespace Saxon.Tests.Xslt
{
    /// <summary>The instructions that saxon:doctype and saxon:deep-update compile to.</summary>
    public class SaxonInstructionsTest
    {
        /// <summary>
        /// Compiles an XPath expression with only the configuration as its static context.
        /// </summary>
        private static Expression X(string xpath) => new XPathEvaluator(Config).createExpression(xpath).getInternalExpression();

        [Fact]
        public void DoctypeDeclarationIsWrittenUnescaped()
        {
            // The dtd namespace elements describe the DOCTYPE to write. An entity value containing
            // double quotes is written in single quotes.
            NodeInfo dtd = Doc("<dtd:doctype xmlns:dtd='http://saxon.sf.net/dtd' name='html' public='-//P' system='s.dtd'>" +
                "<dtd:element name='p' content='(#PCDATA)'/><dtd:attlist element='p'><dtd:attribute name='id' type='ID' value='#IMPLIED'/></dtd:attlist>" +
                "<dtd:entity name='e'>say \"hi\"</dtd:entity><dtd:entity name='g' system='g.gif' notation='gif'/><dtd:notation name='gif' public='-//G'/>" +
                "</dtd:doctype>");
            Assert.Equal("<!DOCTYPE html PUBLIC \"-//P\" \"s.dtd\" [\n<!ELEMENT p (#PCDATA)>\n<!ATTLIST p\n  id ID #IMPLIED>\n" +
                "<!ENTITY e 'say \"hi\"'>\n<!ENTITY g SYSTEM \"g.gif\" NDATA gif>\n<!NOTATION gif PUBLIC \"-//G\">\n]>\n<x/>",
                Transform((c, r) => new Block(new Expression[] { new ValueOf(new SaxonDoctype.Declaration(X("/*")), true, false),
                    new FixedElement(new NoNamespaceName("x"), null, true, Literal.makeEmptySequence()) }).process(new ComplexContentOutputter(r), Focus(c, dtd))));
            // The selected node is a dtd:element, not a dtd:doctype.
            Assert.ThrowsAny<XPathException>(() => new SaxonDoctype.Declaration(X("/*/*[1]")).evaluateItem(Focus(new XsltController(Config, new Executable(Config)), dtd)));
        }

        private static XPathContext Focus(XsltController c, Item item)
        {
            // The single item becomes the context item.
            XPathContextMajor context = c.newXPathContext();
            context.setCurrentIterator(new ManualIterator(item));
            return context;
        }

        [Fact]
        public void DeepUpdateReplacesSelectedMembersUpToTheRoot()
        {
            // Both members of c get y. b and d, which are not selected, keep their values.
            Expression update = new DeepUpdate(X("map{'a': map{'b': 1, 'c': [map{}, map{'x': 2}]}, 'd': 2}"), X("?a?c?1, ?a?c?2"),
                X("map:put(., 'y', 9)"));
            Item result = update.iterate(new XsltController(Config, new Executable(Config)).newXPathContext()).next();
            XPathExpression check = new XPathEvaluator(Config).createExpression("?a?c?1?y, ?a?b, ?a?c?2?y, ?a?c?2?x, ?d");
            Assert.Equal("9 1 9 2 2", string.Join(" ", check.evaluate(check.createDynamicContext(result)).Select(i => i.getStringValue())));
        }

        [Theory]
        [InlineData("., ?k", "9 9 0")]
        [InlineData("?k, ?k?m", "0 9 9")]
        public void DeepUpdateAppliesEachChangeToTheResultOfTheEarlierOnes(string select, string expected)
        {
            // Each change applies to the result of the earlier ones. Updating the root and then ?k
            // gives y at both levels, and ?k then ?k?m skips the root.
            Item result = new DeepUpdate(X("map{'k': map{'m': map{}}}"), X(select), X("map:put(., 'y', 9)")).iterate(new XsltController(Config, new Executable(Config)).newXPathContext()).next();
            XPathExpression check = new XPathEvaluator(Config).createExpression("(?y, 0)[1], (?k?y, 0)[1], (?k?m?y, 0)[1]");
            Assert.Equal(expected, string.Join(" ", check.evaluate(check.createDynamicContext(result)).Select(i => i.getStringValue())));
        }

        // what XQuery's "update map" compiles to: selecting nothing gives the root unchanged, selecting the root gives the action's value
        [Theory]
        [InlineData("?z", "1")]
        [InlineData(".", "2")]
        public void UpdateMapWithNothingOrTheRootSelected(string select, string expected)
        {
            Item result = new DeepUpdate2(UpdateTarget.MAP, X("map{'a': 1}"), X(select), X("map{'a': 2}")).iterate(new XsltController(Config, new Executable(Config)).newXPathContext()).next();
            XPathExpression check = new XPathEvaluator(Config).createExpression("?a");
            Assert.Equal(expected, check.evaluate(check.createDynamicContext(result))[0].getStringValue());
        }
    }
}
