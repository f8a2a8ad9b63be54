/*
 * Keeps samples in a lookup keyed by each Name in invariant upper case, so names are matched
 * without regard to case, and builds a new data set for each request.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Samples
{
	public class SampleCollection : ISampleCollection
	{
		private readonly IDictionary<string, ISample> _SamplesLookUp;

		public SampleCollection(params ISample[] samples)
		{
			if (samples == null)
			{
				throw new ArgumentNullException(nameof(samples));
			}

			// Names differing only in case, such as "Oscillation" and "OSCILLATION", make
			// ToDictionary throw ArgumentException.
			_SamplesLookUp = samples.ToDictionary(s => s.Name.ToUpperInvariant());
		}

		public IEnumerable<string> GetSampleNames()
		{
			// Returns the names with their original casing.
			return _SamplesLookUp.Values.Select(s => s.Name);
		}

		public SampleDataSet GetSampleDataSet(string sampleName)
		{
			if (sampleName == null)
			{
				throw new ArgumentNullException(nameof(sampleName));
			}

			// "oscillation" finds the sample named "Oscillation"; an unknown name throws.
			if (!_SamplesLookUp.TryGetValue(sampleName.ToUpperInvariant(), out var sample))
			{
				throw new InvalidOperationException($"Sample data set '{sampleName}' is not available.");
			}

			return sample.CreateSampleDataSet();
		}
	}
}
