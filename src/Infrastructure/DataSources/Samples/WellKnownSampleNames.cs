namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Infrastructure.DataSources.Samples
{
   using System.Collections.Generic;

   /// <summary>
   /// Contains all sample names.
   /// </summary>
   public static class WellKnownSampleNames
   {
      #region Constants

      /// <summary>
      /// The sample name for the example sample.
      /// </summary>
      public const string Example = "Example";

      /// <summary>
      /// The sample name for the measurement status sample.
      /// </summary>
      public const string MeasurementStatus = "MeasurementStatus";

      /// <summary>
      /// The sample name for the oscillation sample.
      /// </summary>
      public const string Oscillation = "Oscillation";

      /// <summary>
      /// The sample name for the measured value status sample.
      /// </summary>
      public const string MeasuredValueStatus = "MeasuredValueStatus";

      /// <summary>
      /// The sample name for the trend sample.
      /// </summary>
      public const string Trend = "Trend";

      /// <summary>
      /// The sample name for the limit suage sample.
      /// </summary>
      public const string LimitUsage = "LimitUsage";

      /// <summary>
      /// The sample name for the differnt values sample.
      /// </summary>
      public const string DifferentValues = "DifferentValues";

      /// <summary>
      /// The hint text for arguments which use a sample as input.
      /// </summary>
      public const string AvailableSamplesHelpText = "Possible values are 'example', 'measurementstatus', 'limitusage', 'oscillation', 'measuredvaluestatus', 'trend' and 'differentvalues'.";

      #endregion

      #region Public Properties

      /// <summary>
      /// Gets all sample names.
      /// </summary>
      public static readonly IEnumerable<string> AllSamples = new List<string>
                                                         {
                                                            Example,
                                                            MeasurementStatus,
                                                            Oscillation,
                                                            MeasuredValueStatus,
                                                            Trend,
                                                            LimitUsage,
                                                            DifferentValues
                                                         };

      #endregion
   }
}
