namespace Saxon.Hej.lib
{
    using Saxon.Ejavax.xml.transform;
    using Saxon.Hej.@event;

    /// <summary>A Source that can itself send its document, as events, to a receiver.</summary>
    public interface ActiveSource : Source
    {
        /// <summary>Send the whole document to the receiver, opening and closing it.</summary>
        void deliver(Receiver receiver, ParseOptions options);
    }
}
