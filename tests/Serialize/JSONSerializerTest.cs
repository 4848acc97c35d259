using Xunit;
using static Saxon.Tests.Functions.XPathFn;

namespace Saxon.Tests.Serialize
{
    public class JSONSerializerTest
    {
        [Fact]
        public void SerializesJsonAndAdaptiveThroughFnSerialize()
        {
            Assert.Equal("{\"a\":[1,2.5,true,null],\"s\":\"q\\\"\\/\\n\",\"n\":\"<b>x<\\/b>\"}",
                X("serialize(map{'a':[1,2.5,true(),()],'s':'q\"/\n','n':parse-xml('<b>x</b>')}, map{'method':'json','indent':false()})"));
            Assert.Equal("null", X("serialize((), map{'method':'json'})"));
            Assert.Equal("SERE0023", Err("serialize((1,2), map{'method':'json'})"));
            Assert.Equal("SERE0022", Err("serialize(map{1:1,'1':2}, map{'method':'json'})"));
            Assert.Equal("\"a\"\"b\"\nxs:date(\"2020-01-02\")\nmap{\"k\":(1,1.0e0)}\n[()]\n<b>x</b>\nfalse()\nQ{http://www.w3.org/2005/xpath-functions}abs#1",
                X("serialize(('a\"b', xs:date('2020-01-02'), map{'k':(1,1e0)}, [()], parse-xml('<b>x</b>'), false(), abs#1), map{'method':'adaptive'})"));
        }
    }
}
