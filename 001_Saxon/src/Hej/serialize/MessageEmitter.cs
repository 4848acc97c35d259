namespace Saxon.Hej.serialize
{
    using Saxon.Hej.str;

    /// <summary>
    /// The emitter for xsl:message output: each message is written as an XML fragment without an
    /// XML declaration, followed by a newline; without a writer of its own it writes to the
    /// standard error stream.
    /// </summary>
    public class MessageEmitter : XMLEmitter
    {
        public override void open()
        {
            if (writer == null)
            {
                setUnicodeWriter(new UnicodeWriterToWriter(global::System.Console.Error));
            }
            base.open();
        }

        protected override void writeDeclaration()
        {
        }

        public override void endDocument()
        {
            writer.writeCodePoint('\n');
            writer.flush();
        }
    }
}
