using Saxon.Hej;
using Saxon.Hej.lib;
using Saxon.Hej.s9api;

namespace Saxon.Eej.ee.validate
{
    /// <summary>A validation report generator that writes its report to a destination.</summary>
    public class InvalidityReportGeneratorEE : InvalidityReportGenerator
    {
        private Destination destination;

        public InvalidityReportGeneratorEE(Configuration config) : base(config) { }

        /// <summary>Send the report to the destination, serialized with the default properties.</summary>
        public void setDestination(Destination destination)
        {
            this.destination = destination;
            setReceiver(destination?.getReceiver(config.makePipelineConfiguration(), config.obtainDefaultSerializationProperties()));
        }

        public Destination getDestination() => destination;
    }
}
