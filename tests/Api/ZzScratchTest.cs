using System;
using System.IO;
using System.Text;
using Saxon.Api;
using Xunit;

namespace Saxon.Tests.Api
{
    public class ZzScratchTest
    {
        [Fact]
        public void Dump()
        {
            Processor p = new Processor();
            string body = File.ReadAllText("/tmp/scratch/body.xsl");
            string ss = "<xsl:stylesheet version='3.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:f='urn:f' xmlns:xs='http://www.w3.org/2001/XMLSchema' exclude-result-prefixes='f xs'>" + body + "</xsl:stylesheet>";
            XsltPackage pack = p.NewXsltCompiler().CompilePackage(new MemoryStream(Encoding.UTF8.GetBytes(ss)));
            using (FileStream fs = File.Create("/tmp/scratch/out.sef")) { pack.Save(fs); }
            string input = "<doc> <item v='2'>a</item><item/> <item v='5' a='1'>b</item></doc>";
            string r1 = Run(p, pack.Link(), input);
            string r2;
            try { r2 = Run(p, p.NewXsltCompiler().LoadExecutablePackage(new Uri("file:///tmp/scratch/out.sef")), input); }
            catch (Exception e) { r2 = "ERROR " + e.Message; }
            File.WriteAllText("/tmp/scratch/result.txt", r1 + "\n" + r2 + "\n");
        }

        private static string Run(Processor p, XsltExecutable exec, string input)
        {
            XsltTransformer t = exec.Load();
            t.SetInputStream(new MemoryStream(Encoding.UTF8.GetBytes(input)), new Uri("file:///in.xml"));
            StringWriter sw = new StringWriter();
            Serializer s = p.NewSerializer(sw);
            s.SetOutputProperty(new QName("", "omit-xml-declaration"), "yes");
            t.Run(s);
            return sw.ToString();
        }
    }
}
