using System.Collections.Generic;
using Saxon.Hej.lib;
using Saxon.Hej.type;


namespace Saxon.Eej.ee.s9api {

	/// <summary>
	/// The <c>ValidationStatistics</c> class is available to collect and aggregate
	/// the statistics collected during validation of multiple instance documents.
	/// </summary>
	public class ValidationStatistics {

		private ValidationStatisticsRecipient recipient;
		/// <summary>
		/// One dictionary of per-component counts is stored for each validated document.
		/// </summary>
		private readonly IList<IDictionary<SchemaComponent, int>> collectedStats = new List<IDictionary<SchemaComponent, int>>();

		/// <summary>Get the <c>ValidationStatisticsRecipient</c> that can be supplied to a <c>SchemaValidator</c>.</summary>
		/// <returns></returns>
		public ValidationStatisticsRecipient getRecipient() {
			// The recipient is created on first request and then reused, so every validator given
			// it adds to this same list.
			if (recipient == null) {
				recipient = new CollectingRecipient(this);
			}

			return recipient;
		}

		private class CollectingRecipient : ValidationStatisticsRecipient {
			private readonly ValidationStatistics outerInstance;

			public CollectingRecipient(ValidationStatistics outerInstance) {
				this.outerInstance = outerInstance;
			}

			public void notifyValidationStatistics(IDictionary<SchemaComponent, int> statistics) {
				// The list is not synchronized, so calls from several threads at once are
				// serialized here.
				lock (outerInstance.collectedStats) {
					outerInstance.collectedStats.Add(statistics);
				}
			}
		}
	}
}
