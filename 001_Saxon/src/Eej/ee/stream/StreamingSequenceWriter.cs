using Saxon.Hej.expr;
using Saxon.Hej.@event;
using Saxon.Hej.om;

namespace Saxon.Eej.ee.stream
{
    /// <summary>
    /// This class receives the results of the streamed computation of the select expression
    /// and outputs them to the output destination. It acts as a SequenceWriter on the
    /// output side of the pipeline, so it outputs events on the Receiver interface. It
    /// acts as a Receiver on the input side, so it is reasonably easy to connect it into
    /// a Push processing pipeline.
    ///
    /// Unlike other implementations of SequenceWriter, this class does not need to get
    /// involved in the process of character normalization, validation, or document level
    /// attribute checking: Because this receiver is connected directly to the output of the
    /// select expression, the select expression can only return a sequence of items,
    /// all of which are atomic values or nodes. It also avoids making
    /// assumptions about the receiver that it's connected to: the only method call made
    /// on the downstream Receiver is append().
    ///
    /// This class is used in situations where the select expression of xsl:apply-templates
    /// is streamable. It is not generally used in streaming mode,
    /// because then the select expression is processed using push mode. The only exception
    /// to that is when the select expression is an accumulator reference; then the select
    /// expression is evaluated in pull mode even in a streaming context.
    /// </summary>

    public class StreamingSequenceWriter : SequenceWriter
    {
        /// <summary>
        /// Only append() is ever called on this outputter.
        /// </summary>
        private readonly Outputter _out;

        /// <summary>
        /// Create a StreamingSequenceWriter
        /// </summary>
        /// <param name="pipe">the pipelineConfiguration</param>
        /// <param name="out">the receiver to which the results are sent</param>

        public StreamingSequenceWriter(PipelineConfiguration pipe, Outputter @out) : base(pipe)
        {
            _out = @out;
        }

        /// <summary>
        /// Each item goes straight downstream with no normalization or validation, since the select
        /// expression yields only atomic values or nodes.
        /// </summary>
        public override void write(Item item) {
            _out.append(item);
        }
    }
}
