namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Samples
{
	/// <summary>
	/// Sample data source providing the empty sample data set.
	/// </summary>
	public class EmptySample: ISample
	{
		#region ISample Members

		/// <summary>
		/// Reuses the empty set's own name so the sample and its data set always match.
		/// </summary>
		public string Name => SampleDataSet.Empty.Name;

		public SampleDataSet CreateSampleDataSet()
		{
			return SampleDataSet.Empty;
		}

		#endregion
	}
}
