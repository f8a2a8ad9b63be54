using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRuleDefinitions;
using Zenlelio.WELVIREL.PiWeb.Extensions.AlarmRuleDefinitionPackaging.Core;
using Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRules.Service;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRuleDefinitions.Service
{
	/// <summary>
	/// Definition service over one repository. Reads replace the read definitions; added, updated
	/// and deleted packages are kept locally until WriteAsync stores them as binaries or Discard
	/// drops them.
	/// </summary>
	public sealed class AlarmRuleDefinitionService : IAlarmRuleDefinitionService
	{
		#region Fields

		private readonly IAlarmRuleDefinitionRepository _Repository;
		private readonly LocalEdits<AlarmRuleDefinition, AlarmRuleDefinitionPackage> _Edits =
			new LocalEdits<AlarmRuleDefinition, AlarmRuleDefinitionPackage>( definition => definition.Uuid, package => package.Uuid );

		#endregion

		#region Constructors

		public AlarmRuleDefinitionService( IAlarmRuleDefinitionRepository repository )
		{
			_Repository = repository ?? throw new ArgumentNullException( nameof( repository ) );
		}

		#endregion

		#region Events

		public event EventHandler Changed;

		#endregion

		#region Properties

		/// <summary>
		/// The read definitions in read order, each with its local edit, followed by the definitions
		/// of the added packages.
		/// </summary>
		public IImmutableList<AlarmRuleDefinitionEntry> Entries
		{
			get
			{
				return _Edits.GetEntries( ( definition, state ) => new AlarmRuleDefinitionEntry( definition, state ),
					( package, state ) => new AlarmRuleDefinitionEntry( package.Definition, state ) );
			}
		}

		#endregion

		#region Public Methods

		public async Task ReadAsync()
		{
			_Edits.SetRead( await _Repository.GetAlarmRuleDefinitionsAsync() );
			OnChanged();
		}

		/// <summary>
		/// Sends deletions, updates and additions in this order, each package as its binary. Each
		/// edit leaves the local edits and joins the read definitions as soon as the repository took
		/// it, so a failure keeps only the edits not yet written.
		/// </summary>
		public async Task WriteAsync()
		{
			try
			{
				await _Edits.WriteAsync( uuid => _Repository.DeleteAlarmRuleDefinitionBinaryAsync( uuid ),
					async ( uuid, package ) =>
					{
						var binary = ToBinary( uuid, package );
						await _Repository.UpdateAlarmRuleDefinitionBinaryAsync( binary );
						return FromBinary( binary ).Definition;
					},
					async package =>
					{
						var binary = ToBinary( package.Uuid, package );
						await _Repository.AddAlarmRuleDefinitionBinaryAsync( binary );
						return FromBinary( binary ).Definition;
					} );
			}
			finally
			{
				OnChanged();
			}
		}

		public void Discard()
		{
			_Edits.Discard();
			OnChanged();
		}

		/// <summary>
		/// Reads the package from the repository's binary, or null where it has none.
		/// </summary>
		public async Task<AlarmRuleDefinitionPackage> GetAlarmRuleDefinitionPackageAsync( Guid uuid )
		{
			var binary = await _Repository.GetAlarmRuleDefinitionBinaryAsync( uuid );
			return binary == null ? null : FromBinary( binary );
		}

		/// <summary>
		/// Adds a package locally. A read definition that was deleted locally comes back as updated;
		/// a definition that is present already is refused.
		/// </summary>
		public void AddAlarmRuleDefinitionPackage( AlarmRuleDefinitionPackage package )
		{
			if( package == null ) throw new ArgumentNullException( nameof( package ) );

			if( !_Edits.TryAdd( package ) )
				throw new ArgumentException( $"An alarm rule definition with uuid {package.Uuid} exists already.", nameof( package ) );

			OnChanged();
		}

		/// <summary>
		/// Deletes a definition locally; a locally added package is just dropped, an unknown uuid is
		/// ignored.
		/// </summary>
		public void DeleteAlarmRuleDefinitionPackage( Guid uuid )
		{
			_Edits.Delete( uuid );
			OnChanged();
		}

		/// <summary>
		/// Replaces the package of a read or added definition locally; an unknown or deleted one is
		/// refused.
		/// </summary>
		public void UpdateAlarmRuleDefinitionPackage( Guid uuid, AlarmRuleDefinitionPackage package )
		{
			if( package == null ) throw new ArgumentNullException( nameof( package ) );

			if( !_Edits.TryUpdate( uuid, package ) )
				throw new ArgumentException( $"There is no alarm rule definition with uuid {uuid} to update.", nameof( uuid ) );

			OnChanged();
		}

		public Task<bool> IsAvailableAsync()
		{
			return _Repository.IsAvailableAsync();
		}

		public void Dispose()
		{
			_Repository.Dispose();
		}

		#endregion

		#region Private Methods

		private static AlarmRuleDefinitionBinary ToBinary( Guid uuid, AlarmRuleDefinitionPackage package )
		{
			return new AlarmRuleDefinitionBinary( uuid, package.ToBytes() );
		}

		private static AlarmRuleDefinitionPackage FromBinary( AlarmRuleDefinitionBinary binary )
		{
			return AlarmRuleDefinitionPackage.FromBytes( binary.Content );
		}

		private void OnChanged()
		{
			Changed?.Invoke( this, EventArgs.Empty );
		}

		#endregion
	}
}
