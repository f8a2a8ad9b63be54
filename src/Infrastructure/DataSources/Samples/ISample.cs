/*
 * A named sample that can build its sample data set.
 */
namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Samples {
	public interface ISample {
		string Name { get; }
		SampleDataSet CreateSampleDataSet();
	}
}
