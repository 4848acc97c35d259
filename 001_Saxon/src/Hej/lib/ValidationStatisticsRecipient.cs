namespace Saxon.Hej.lib
{
    using System.Collections.Generic;
    using Saxon.Hej.type;

    /// <summary>Receives, at the end of a validation episode, how many times each schema component was used.</summary>
    public interface ValidationStatisticsRecipient
    {
        void notifyValidationStatistics(IDictionary<SchemaComponent, int> statistics);
    }
}
