namespace Saxon.Hej.serialize
{
    using Saxon.Hej.@event;

    /// <summary>A pass-through receiver that a serializer pipeline may put in front of the serializer proper.</summary>
    public class ProxyReceiverWithExpandedStreamResult : ProxyReceiver
    {
        public ProxyReceiverWithExpandedStreamResult(Receiver next) : base(next)
        {
        }

        /// <summary>The receiver without such a wrapper in front of it.</summary>
        public static Receiver eliminate(Receiver receiver) =>
            receiver is ProxyReceiverWithExpandedStreamResult p ? p.getNextReceiver() : receiver;
    }
}
