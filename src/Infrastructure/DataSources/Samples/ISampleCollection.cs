/*
 * Lists sample names and returns the data set for a name.
 */
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Samples {
	public interface ISampleCollection {
		IEnumerable<string> GetSampleNames();
		SampleDataSet GetSampleDataSet( string sampleName );
	}
}
