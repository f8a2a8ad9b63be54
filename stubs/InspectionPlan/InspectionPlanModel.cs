// Stand-in replacement for the inspection plan model of the outside inspection plan library: it
// connects to the quality database its factory hands out for a connection, and holds it.
using System;
using QdbInterfaces;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public sealed class InspectionPlanModel : IAbstractInspectionPlanModel
	{
		private readonly IQualityDatabaseFactory _QualityDatabaseFactory;

		public InspectionPlanModel( IQualityDatabaseFactory qualityDatabaseFactory )
		{
			_QualityDatabaseFactory = qualityDatabaseFactory ?? throw new ArgumentNullException( nameof( qualityDatabaseFactory ) );
		}

		/// <summary>The database connected to; null until Connect ran.</summary>
		public IQualityDatabase QualityDatabase { get; private set; }

		public void Connect( DatabaseConnection connection, ILoginRequestHandler loginRequestHandler )
		{
			QualityDatabase = _QualityDatabaseFactory.CreateQualityDatabase( connection, loginRequestHandler );
		}
	}
}
