using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.lib;
using Saxon.Hej.s9api;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Expr
{
    public class XPathContextTest
    {
        private static XPathContextMajor NewContext() => new Controller(new Configuration()).newXPathContext();

        [Fact]
        public void LocalVariablesLiveInTheStackFrameOfTheNearestMajorContext()
        {
            SlotManager map = new SlotManager();
            // Slot numbers are handed out in order from 0.
            Assert.Equal(0, map.allocateSlotNumber(new StructuredQName("", NamespaceUri.NULL, "a"), null));
            Assert.Equal(1, map.allocateSlotNumber(new StructuredQName("", NamespaceUri.NULL, "b"), null));
            XPathContextMajor outer = NewContext();
            outer.openStackFrame(map);
            outer.setLocalVariable(1, new StringValue("one"));

            // A minor context and a new major context share the frame until the latter opens its own.
            XPathContextMinor minor = outer.newMinorContext();
            // Setting through the minor context changes outer's frame, as the next line shows.
            minor.setLocalVariable(0, new Int64Value(0));
            Assert.Equal("0", outer.evaluateLocalVariable(0).head().getStringValue());
            XPathContextMajor inner = outer.newContext();
            // Until it opens a frame of its own, the new major context reads its caller's
            // variables.
            Assert.Equal("one", inner.evaluateLocalVariable(1).head().getStringValue());
            // After this one-slot frame is opened, slot 0 in inner is separate from slot 0 in
            // outer.
            inner.openStackFrame(1);
            inner.setLocalVariable(0, new StringValue("inner"));
            Assert.Equal("0", outer.evaluateLocalVariable(0).head().getStringValue());

            // A thread context copies the frame, so its assignments stay its own.
            XPathContextMajor thread = XPathContextMajor.newThreadContext(outer);
            thread.setLocalVariable(1, new StringValue("thread"));
            Assert.Equal("one", outer.evaluateLocalVariable(1).head().getStringValue());
            // The frame map keeps each variable's name at its slot.
            Assert.Equal("b", outer.getStackFrame().getStackFrameMap().getVariableMap()[1].getLocalPart());

            // A clean context has neither the variables nor the focus of its creator.
            outer.setCurrentIterator(new ManualIterator(new StringValue("x")));
            XPathContextMajor clean = outer.newCleanContext();
            Assert.Null(clean.getContextItem());
            Assert.Empty(clean.getStackFrame().getStackFrameValues());
            Assert.Same(outer, clean.getCaller());
            // Any chain of minor contexts leads back to the major context it came from.
            Assert.Same(outer, outer.newMinorContext().newMinorContext().getMajorContext());
        }

        [Fact]
        public void FocusComesFromTheCurrentIteratorAndItsAbsenceIsXpdy0002()
        {
            XPathContextMajor c = NewContext();
            ContextItemExpression dot = new ContextItemExpression();
            XPathException e = Assert.Throws<XPathException>(() => dot.evaluateItem(c));
            Assert.Equal("XPDY0002", e.getErrorCodeQName().getLocalPart());
            // The error carries the context in which it was raised.
            Assert.Same(c, e.getXPathContext());
            Assert.Equal("XPDY0002", Assert.Throws<XPathException>(() => c.getLast()).getErrorCodeQName().getLocalPart());

            XPathContextMinor m = c.newMinorContext();
            // The context item is the item focus.next() returned last, so next must be called
            // before the dot is evaluated.
            FocusIterator focus = m.trackFocus(SequenceTool.fromItems(new Int64Value(7), new Int64Value(8)).iterate());
            focus.next();
            Assert.Equal("7", dot.evaluateItem(m).getStringValue());
            Assert.Equal(2, m.getLast());
            Assert.False(m.isAtLast());
            focus.next();
            Assert.True(m.isAtLast());
            // The focus was set only on the minor context; the major one still has none.
            Assert.Null(c.getContextItem());
        }

        private class Recorder : ErrorReporter
        {
            public readonly List<XmlProcessingError> errors = new List<XmlProcessingError>();

            public void report(XmlProcessingError error) => errors.Add(error);
        }

        [Fact]
        public void AFatalErrorIsReportedOnce()
        {
            Controller controller = new Controller(new Configuration());
            Recorder recorder = new Recorder();
            controller.setErrorReporter(recorder);
            XPathException err = new XPathException("boom", "FOER0000");
            controller.reportFatalError(err);
            // Reporting the same exception twice reaches the reporter once.
            controller.reportFatalError(err);
            Assert.Single(recorder.errors);
            Assert.Equal("FOER0000", recorder.errors[0].getErrorCodeQName().getLocalPart());
            // Contexts take their error reporter from the controller.
            Assert.Same(recorder, controller.newXPathContext().newMinorContext().getErrorReporter());
        }

        [Fact]
        public void CurrentDateTimeIsFixedPerExecutionAndGivesTheImplicitTimezone()
        {
            XPathContextMajor c = NewContext();
            DateTimeValue now = DateTimeValue.getCurrentDateTime(c);
            // Every context of one controller sees the same current date-time object.
            Assert.Same(now, c.newMinorContext().getCurrentDateTime());
            Assert.Equal(now.getTimezoneInMinutes(), c.getImplicitTimezone());

            // Values without a timezone are taken to be in the implicit one.
            CalendarValue local = DateTimeValue.parseDateTime("2020-01-01T00:00:00");
            CalendarValue utc = DateTimeValue.parseDateTime("2020-01-01T00:00:00Z");
            // local is taken as in the implicit timezone: with +60 minutes it is 23:00Z the day
            // before, so d is -3600 seconds.
            DayTimeDurationValue d = local.subtract(utc, c);
            Assert.Equal(-c.getImplicitTimezone() * 60L, d.getLengthInSeconds());
        }
    }
}
