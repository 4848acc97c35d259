using System;
using System.IO;
using System.Text;
using Saxon.Api;
using Saxon.Ejava.util;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej.query;
using Xunit;
using static Saxon.Tests.Functions.XPathFn;

namespace Saxon.Tests.Serialize
{
    public class JSONSerializerTest
    {
        [Fact]
        public void SerializesJsonAndAdaptiveThroughFnSerialize()
        {
            // The json method escapes the solidus and maps the empty sequence to null. A node is
            // written as its XML markup inside a JSON string.
            Assert.Equal("{\"a\":[1,2.5,true,null],\"s\":\"q\\\"\\/\\n\",\"n\":\"<b>x<\\/b>\"}",
                X("serialize(map{'a':[1,2.5,true(),()],'s':'q\"/\n','n':parse-xml('<b>x</b>')}, map{'method':'json','indent':false()})"));
            Assert.Equal("null", X("serialize((), map{'method':'json'})"));
            // A sequence of more than one item has no JSON form. The next check needs SERE0022
            // because the keys 1 and '1' serialize to the same JSON key.
            Assert.Equal("SERE0023", Err("serialize((1,2), map{'method':'json'})"));
            Assert.Equal("SERE0022", Err("serialize(map{1:1,'1':2}, map{'method':'json'})"));
            // Adaptive output puts each item on its own line and doubles a quote inside a string.
            Assert.Equal("\"a\"\"b\"\nxs:date(\"2020-01-02\")\nmap{\"k\":(1,1.0e0)}\n[()]\n<b>x</b>\nfalse()\nQ{http://www.w3.org/2005/xpath-functions}abs#1",
                X("serialize(('a\"b', xs:date('2020-01-02'), map{'k':(1,1e0)}, [()], parse-xml('<b>x</b>'), false(), abs#1), map{'method':'adaptive'})"));
        }

        [Fact]
        public void JsonAndAdaptiveResultsOfStylesheetsAndQueriesAreNotBuiltIntoDocuments()
        {
            Processor p = new Processor();
            Xslt30Transformer t = p.NewXsltCompiler().Compile(new MemoryStream(Encoding.UTF8.GetBytes(
                "<xsl:stylesheet version='3.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:output method='json' indent='no'/>" +
                "<xsl:template name='xsl:initial-template'><xsl:sequence select=\"map{'a':[1,2]}\"/></xsl:template></xsl:stylesheet>")), new Uri("file:///s.xsl")).Load30();
            StringWriter sw = new StringWriter();
            // The map has to reach the JSON serializer as an item, not wrapped in a result
            // document.
            t.CallTemplate(null, p.NewSerializer(sw));
            Assert.Equal("{\"a\":[1,2]}", sw.ToString());
            Saxon.Hej.Configuration config = new Saxon.Hej.Configuration();
            sw = new StringWriter();
            // The method is set inside the query itself, so the empty Properties passed to run
            // must not override it.
            config.newStaticQueryContext().compileQuery("declare namespace output = 'http://www.w3.org/2010/xslt-xquery-serialization';"
                + " declare option output:method 'adaptive'; map{'a':[1,2]}, <b/>")
                .run(new DynamicQueryContext(config), new StreamResult(sw), new Properties());
            Assert.Equal("map{\"a\":[1,2]}\n<b/>", sw.ToString());
        }
    }
}
