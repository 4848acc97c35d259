/*
 * Holds a component body and its streaming inversion. invert builds the Inversion from the body,
 * and getWatch and explain then delegate to it, so invert must succeed before either is called. A
 * failed inversion is reported as a new error whose message says whether the body was guaranteed
 * streamable under W3C rules.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.trace;
using Saxon.Hej.trans;

namespace Saxon.Eej.ee.stream
{
    public class ComponentInversion {

        private readonly Expression body;

        /// <summary>
        /// Stays null until invert succeeds; getWatch, getInversion and explain all read it.
        /// </summary>
        private Inversion inversion;

        private SlotManager stackFrame;
        
        public ComponentInversion(Expression body) {
            this.body = body;
        }

        public Watch getWatch(WatchManager wm, ItemFeed result, XPathContext context) {
            return inversion.getWatch(wm, result, context);
        }

        public void invert(bool isW3CStreamable) {
            try {
                inversion = Inversion.invertExpression(body, false);
            } catch (XPathException e) {
                // Only the wording depends on this flag; in both cases the underlying message is
                // appended.
                string msg = isW3CStreamable ?
                        "although it is" :
                        "and is not";
                XPathException xe = new XPathException("Component cannot be streamed, " + msg + " guaranteed streamable according to W3C rules. " + e.Message, "SXST0062");
                // Copies the underlying error's code over the code given in the constructor, so
                // callers see that code while the message gains the streaming context.
                xe.setErrorCodeQName(e.getErrorCodeQName());
                xe.setLocator(body.getLocation());
                xe.setXPathContext(e.getXPathContext());
                throw xe;
            }
        }
        
        public void setStackFrame(SlotManager frame) {
            this.stackFrame = frame;
        }

        public SlotManager getStackFrame() {
            return stackFrame;
        }

        public Inversion getInversion() {
            return inversion;
        }


        /// <summary>
        /// Writes the body's line and module as attributes, then the inversion's own description,
        /// then the full body.
        /// </summary>
        public void explain(ExpressionPresenter presenter) {
            Expression body = this.body;
            presenter.emitAttribute("line", body.getLocation().getLineNumber() + "");
            presenter.emitAttribute("module", body.getLocation().getSystemId());
            presenter.emitAttribute("streaming", "true");
            inversion.explain(presenter);
            body.export(presenter);
        }
    }
}
