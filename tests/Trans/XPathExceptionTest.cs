using System;
using Saxon.Hej.expr.parser;
using Saxon.Hej.trans;
using Xunit;

namespace Saxon.Tests.Trans
{
    public class XPathExceptionTest
    {
        [Fact]
        public void ErrorCodesAreSetKeptAndReplacedByTheRules()
        {
            XPathException e = new XPathException("bad", "FORG0001");
            // An unprefixed code is placed in the standard error namespace.
            Assert.Equal("Q{http://www.w3.org/2005/xqt-errors}FORG0001", e.getErrorCodeQName().getEQName());
            // maybeWithErrorCode sets a code only when none is present.
            Assert.Equal("FORG0001", e.maybeWithErrorCode("XPTY0004").getErrorCodeQName().getLocalPart());
            // The code is replaced only when the current code equals the first argument. The check
            // on copy below shows e itself changes to FOCA0002.
            Assert.Equal("FORG0001", e.replacingErrorCode("FOCA0002", "XTSE0020").getErrorCodeQName().getLocalPart());
            Assert.Equal("FOCA0002", e.replacingErrorCode("FORG0001", "FOCA0002").getErrorCodeQName().getLocalPart());
            Assert.Equal("XTSE0020", new XPathException("x").maybeWithErrorCode("XTSE0020").getErrorCodeQName().getLocalPart());

            Loc here = new Loc("a.xsl", 3, 4);
            // Loc.NONE does not count as a location. The first real location is kept and later
            // ones are ignored.
            e.maybeSetLocation(Loc.NONE);
            e.maybeSetLocation(here);
            e.maybeSetLocation(new Loc("b.xsl", 9, 9));
            Assert.Same(here, e.getLocator());
            e.asStaticError().setIsTypeError(true);
            // withMessage keeps the code, the location and the static and type-error flags.
            XPathException copy = e.withMessage("other");
            Assert.Equal("other", copy.Message);
            Assert.Equal("FOCA0002", copy.getErrorCodeQName().getLocalPart());
            Assert.Same(here, copy.getLocator());
            Assert.True(copy.isStaticError() && copy.isTypeError());
        }

        [Fact]
        public void ExceptionsAndIncidentsConvertToXPathExceptions()
        {
            XPathException inner = new XPathException("inner", "FOHA0001");
            // The original exception is returned when it is wrapped directly or held as an inner
            // exception.
            Assert.Same(inner, XPathException.makeXPathException(new UncheckedXPathException(inner)));
            Assert.Same(inner, XPathException.makeXPathException(new Exception("wrapper", inner)));
            XPathException wrapped = XPathException.makeXPathException(new InvalidOperationException("io"));
            Assert.Equal("io", wrapped.Message);
            // A foreign exception keeps its message and gets no error code.
            Assert.Null(wrapped.getErrorCodeQName());
            Assert.Equal("ZZZZ9999", new UncheckedXPathException("m", "ZZZZ9999").getXPathException().getErrorCodeQName().getLocalPart());

            // The converted exception keeps the incident's message, code, line and static flag,
            // even though the incident is a warning.
            XmlProcessingIncident incident = new XmlProcessingIncident("streaming failed", "XTSE3430", new Loc("s.xsl", 7, 1)).asWarning();
            incident.setStaticError(true);
            XPathException e = XPathException.fromXmlProcessingError(incident);
            Assert.Equal("streaming failed", e.Message);
            Assert.Equal("XTSE3430", e.getErrorCodeQName().getLocalPart());
            Assert.Equal(7, e.getLocator().getLineNumber());
            Assert.True(e.isStaticError());
            Assert.Same(inner, XPathException.fromXmlProcessingError(new XmlProcessingException(inner)));
        }

        [Fact]
        public void ErrWrapFormatsNamesAndValues()
        {
            Assert.Equal("<p:e>", Err.wrap("p:e", Err.ELEMENT));
            Assert.Equal("@a", Err.wrap("a", Err.ATTRIBUTE));
            Assert.Equal("\"a\\nb\"", Err.wrap("a\nb"));
            Assert.Equal("'say \"x\"'", Err.wrap("say \"x\""));
            // A long value keeps its first and last ten characters, with "..." in between.
            Assert.Equal("\"0123456789...abcdefghij\"", Err.wrap("0123456789" + new string('-', 30) + "abcdefghij", Err.VALUE));
        }
    }
}
