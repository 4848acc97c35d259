using Saxon.Eej.config;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Xunit;

namespace Saxon.Tests.Event
{
    public class PipelineFilterTest
    {
        private static readonly NamespaceUri A = NamespaceUri.of("http://a");
        private static readonly NamespaceUri B = NamespaceUri.of("http://b");

        [Fact]
        public void FiltersReshapeTheEventStream()
        {
            PipelineConfiguration pipe = new Configuration().makePipelineConfiguration();
            EventRecorder first = new EventRecorder(pipe);
            EventRecorder second = new EventRecorder(pipe);
            // The tee gives both branches every event; on one branch comments and PIs are
            // stripped and the text around them joined, then names are given the namespace
            // bindings they need.
            Receiver head = new TeeOutputter(new CommentStripper(new NamespaceReducer(first)), second);
            head.open();
            head.startDocument(0);
            // Both attributes use namespace B but under prefixes q and p. The element also uses p,
            // bound to A, so the reducer must rename the attribute's p; the first branch expects
            // p_1.
            AttributeMap atts = SmallAttributeMap.of(new[] {
                new AttributeInfo(new FingerprintedQName("q", B, "x"), BuiltInAtomicType.UNTYPED_ATOMIC, "1", Loc.NONE, 0),
                new AttributeInfo(new FingerprintedQName("p", B, "y"), BuiltInAtomicType.UNTYPED_ATOMIC, "2", Loc.NONE, 0)
            });
            // No namespaces are declared here. The unreduced branch therefore records "{}", and
            // all bindings on the first branch come from the reducer.
            head.startElement(new FingerprintedQName("p", A, "e"), Untyped.INSTANCE, atts, NamespaceMap.emptyMap(), Loc.NONE, 0);
            head.characters(StringView.of("ab"), Loc.NONE, 0);
            head.comment(StringView.of("c"), Loc.NONE, 0);
            // The processing instruction has empty data, so only its target reaches the recorder.
            head.processingInstruction("pi", StringView.of(""), Loc.NONE, 0);
            head.characters(StringView.of("cd"), Loc.NONE, 0);
            head.endElement();
            // This comment sits outside the element, so stripping at document level is checked
            // too.
            head.comment(StringView.of("after"), Loc.NONE, 0);
            head.endDocument();
            head.close();

            // Without the comment and PI between them, "ab" and "cd" arrive as one text event,
            // "abcd".
            Assert.Equal(new[] {
                "open", "doc", "<p:e [q:x=1 p_1:y=2] {p:http://a p_1:http://b q:http://b}", "text abcd", "</>", "/doc", "close"
            }, first.events);
            Assert.Equal(new[] {
                "open", "doc", "<p:e [q:x=1 p:y=2] {}", "text ab", "comment c", "pi pi", "text cd", "</>", "comment after", "/doc", "close"
            }, second.events);

            // EvaluationNuisance, a filter built on ProxyReceiver: an asterisk after every tenth character.
            EventRecorder third = new EventRecorder(pipe);
            // Twelve characters give one asterisk after the tenth and none at the end:
            // "abcdefghij*kl".
            new EvaluationNuisance(third).characters(StringView.of("abcdefghijkl"), Loc.NONE, 0);
            Assert.Equal("text abcdefghij*kl", third.events[0]);
        }
    }
}
