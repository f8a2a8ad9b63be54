// Stand-in replacement for the data server's alarm service: alarm rules by uuid and by part, and
// alarm rule packages kept as binaries whose definitions and icons are read from their content.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using AlarmService;
using Newtonsoft.Json;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRuleDefinitions;
using Zenlelio.WELVIREL.PiWeb.Common.Security.Cryptography;
using Zenlelio.WELVIREL.PiWeb.Extensions.AlarmRuleDefinitionPackaging.Core;

namespace QdbInterfaces
{
	public sealed partial class DataServer
	{
		// Rules are kept as the JSON a real server stores, so values come back as JSON reading gives them.
		private readonly Dictionary<Guid, string> _AlarmRules = new Dictionary<Guid, string>();
		private readonly Dictionary<Guid, byte[]> _AlarmRulePackages = new Dictionary<Guid, byte[]>();

		#region alarm rules

		internal AlarmRuleGetViewModel[] GetAlarmRules( Func<AlarmRuleGetViewModel, bool> predicate )
		{
			lock( _Lock )
				return _AlarmRules.Values.Select( JsonConvert.DeserializeObject<AlarmRuleGetViewModel> ).Where( predicate ).ToArray();
		}

		internal AlarmRuleGetViewModel GetAlarmRule( Guid uuid )
		{
			lock( _Lock )
				return _AlarmRules.TryGetValue( uuid, out var json ) ? JsonConvert.DeserializeObject<AlarmRuleGetViewModel>( json ) : null;
		}

		/// <summary>Stores a new rule, owned by the user who sends it; one sent without a language gets the server's (invariant) culture.</summary>
		internal void CreateAlarmRule( string user, AlarmRulePostViewModel rule )
		{
			lock( _Lock )
			{
				if( _AlarmRules.ContainsKey( rule.Uuid ) )
					throw new HttpRequestException( $"An alarm rule '{rule.Uuid}' exists already." );
				_AlarmRules[ rule.Uuid ] = JsonConvert.SerializeObject( new AlarmRuleGetViewModel
				{
					Uuid = rule.Uuid, Name = rule.Name, Owner = string.IsNullOrEmpty( user ) ? null : user, PartUuid = rule.PartUuid,
					RuleUuid = rule.RuleUuid, Status = rule.Status, Language = rule.Language ?? CultureInfo.InvariantCulture.Name, PropertyConfiguration = rule.PropertyConfiguration
				} );
			}
		}

		internal void UpdateAlarmRule( Guid uuid, AlarmRulePutViewModel rule )
		{
			lock( _Lock )
			{
				var stored = GetAlarmRule( uuid ) ?? throw new HttpRequestException( $"There is no alarm rule '{uuid}'." );
				_AlarmRules[ uuid ] = JsonConvert.SerializeObject( new AlarmRuleGetViewModel
				{
					Uuid = uuid, Name = rule.Name, Owner = stored.Owner, PartUuid = rule.PartUuid,
					RuleUuid = rule.RuleUuid, Status = rule.Status, Language = rule.Language, PropertyConfiguration = rule.PropertyConfiguration
				} );
			}
		}

		internal void DeleteAlarmRule( Guid uuid )
		{
			lock( _Lock )
				_AlarmRules.Remove( uuid );
		}

		#endregion

		#region alarm rule packages

		/// <summary>Stores a package as given; it must be readable and hold the definition of that uuid.</summary>
		internal void StoreAlarmRulePackage( Guid uuid, byte[] content, bool isNew )
		{
			AlarmRuleDefinitionPackage package;
			try
			{
				package = AlarmRuleDefinitionPackage.FromBytes( content );
			}
			catch( InvalidDataException e )
			{
				throw new HttpRequestException( $"The alarm rule package '{uuid}' cannot be read.", e );
			}

			if( package.Uuid != uuid )
				throw new HttpRequestException( $"The alarm rule package holds the definition '{package.Uuid}', not '{uuid}'." );

			lock( _Lock )
			{
				if( isNew == _AlarmRulePackages.ContainsKey( uuid ) )
					throw new HttpRequestException( isNew ? $"An alarm rule package '{uuid}' exists already." : $"There is no alarm rule package '{uuid}'." );
				_AlarmRulePackages[ uuid ] = content.ToArray();
			}
		}

		internal void DeleteAlarmRulePackage( Guid uuid )
		{
			lock( _Lock )
				_AlarmRulePackages.Remove( uuid );
		}

		internal byte[] GetAlarmRulePackage( Guid uuid )
		{
			lock( _Lock )
				return _AlarmRulePackages.TryGetValue( uuid, out var content ) ? content.ToArray() : null;
		}

		internal byte[] GetAlarmRuleDefinitionIcon( Guid uuid )
		{
			var content = GetAlarmRulePackage( uuid ) ?? throw new HttpRequestException( $"There is no alarm rule package '{uuid}'." );
			var icon = AlarmRuleDefinitionPackage.FromBytes( content ).Definition.Icon;
			return icon.IsDefaultOrEmpty ? null : icon.ToArray();
		}

		/// <summary>The definitions of the stored packages, sent as JSON as a real server sends them.</summary>
		internal AlarmRuleDefinitionGetViewModel[] GetAlarmRuleDefinitions()
		{
			byte[][] contents;
			lock( _Lock )
				contents = _AlarmRulePackages.Values.ToArray();

			var definitions = contents.Select( c => ToViewModel( AlarmRuleDefinitionPackage.FromBytes( c ).Definition, c ) ).ToArray();
			return JsonConvert.DeserializeObject<AlarmRuleDefinitionGetViewModel[]>( JsonConvert.SerializeObject( definitions ) );
		}

		private static AlarmRuleDefinitionGetViewModel ToViewModel( AlarmRuleDefinition definition, byte[] content )
		{
			return new AlarmRuleDefinitionGetViewModel
			{
				Uuid = definition.Uuid,
				Name = definition.Name,
				RequiredFeatureLevel = definition.RequiredFeatureLevel,
				Description = definition.Description,
				Category = definition.Category,
				Properties = definition.Properties.ToDictionary( p => p.Key, p => p.Value ),
				Type = definition.Type.ToString(),
				BinaryHash = ContentHash.Compute( content ).ToString(),
				PropertyDefinitionCollection = new PropertyDefinitionCollectionGetViewModel
				{
					Categories = definition.PropertyDefinitionCollection.Categories.Values
						.Select( c => new CategoryGetViewModel { Id = c.Id, Name = c.Name, Priority = c.Priority } ).ToList(),
					Entries = definition.PropertyDefinitionCollection.Entries.Values.Select( e => new PropertyDefinitionGetViewModel
					{
						Id = e.Id,
						Name = e.Name,
						Description = e.Description,
						CategoryId = e.CategoryId,
						Type = e.Type.ToString(),
						Priority = e.Priority,
						DefaultValue = new PropertyValueViewModel { Type = e.DefaultValueContainer.Type.ToString(), Value = e.DefaultValueContainer.Value },
						VisibilityExpression = e.VisibilityExpression,
						Options = e.Options.Select( o => new ValueOptionGetViewModel { Value = o.Value, Name = o.Name, Description = o.Description } ).ToList(),
						AdditionalContraints = e.AdditionalConstraints.ToDictionary( c => c.Key, c => c.Value )
					} ).ToList()
				}
			};
		}

		#endregion
	}
}
