// Stand-in replacement for the alarm rule definition domain of the outside common domain library:
// the immutable definition with its builder and type, its stored binary form, and the repository contract.
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRuleDefinitions.Properties;
using Zenlelio.WELVIREL.PiWeb.Common.Security.Cryptography;

namespace Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRuleDefinitions
{
	public enum AlarmRuleDefinitionType
	{
		Standard,
		Custom
	}

	/// <summary>
	/// Describes a kind of alarm rule and the properties a rule of this kind is configured with. The
	/// icon and the hash of the stored binary come from the binary, not from the definition's JSON.
	/// </summary>
	public sealed class AlarmRuleDefinition
	{
		public AlarmRuleDefinition( Guid uuid, string name, int requiredFeatureLevel, string description, string category,
		                            ImmutableArray<byte> icon, IImmutableDictionary<string, string> properties, AlarmRuleDefinitionType type,
		                            ContentHash binaryHash, PropertyDefinitionCollection propertyDefinitionCollection )
		{
			Uuid = uuid;
			Name = name;
			RequiredFeatureLevel = requiredFeatureLevel;
			Description = description;
			Category = category;
			Icon = icon;
			Properties = properties ?? ImmutableDictionary<string, string>.Empty;
			Type = type;
			BinaryHash = binaryHash;
			PropertyDefinitionCollection = propertyDefinitionCollection ?? PropertyDefinitionCollection.Empty;
		}

		public Guid Uuid { get; }
		public string Name { get; }
		public int RequiredFeatureLevel { get; }
		public string Description { get; }
		public string Category { get; }
		[JsonIgnore] public ImmutableArray<byte> Icon { get; }
		public IImmutableDictionary<string, string> Properties { get; }
		public AlarmRuleDefinitionType Type { get; }
		[JsonIgnore] public ContentHash BinaryHash { get; }
		public PropertyDefinitionCollection PropertyDefinitionCollection { get; }
	}

	public sealed class AlarmRuleDefinitionBuilder
	{
		public Guid Uuid { get; set; }
		public string Name { get; set; }
		public int RequiredFeatureLevel { get; set; }
		public string Description { get; set; }
		public string Category { get; set; }
		public ImmutableArray<byte> Icon { get; set; }
		public IImmutableDictionary<string, string> Properties { get; set; }
		public AlarmRuleDefinitionType Type { get; set; }
		public ContentHash BinaryHash { get; set; }
		public PropertyDefinitionCollection PropertyDefinitionCollection { get; set; }

		public AlarmRuleDefinition ToImmutable() => new AlarmRuleDefinition( Uuid, Name, RequiredFeatureLevel, Description, Category, Icon,
		                                                                    Properties, Type, BinaryHash, PropertyDefinitionCollection );
	}

	/// <summary>
	/// The stored form of an alarm rule definition package: its uuid and the package bytes.
	/// </summary>
	public sealed class AlarmRuleDefinitionBinary
	{
		public AlarmRuleDefinitionBinary( Guid uuid, byte[] content )
		{
			Uuid = uuid;
			Content = content ?? throw new ArgumentNullException( nameof( content ) );
		}

		public Guid Uuid { get; }
		public byte[] Content { get; }
	}

	public interface IAlarmRuleDefinitionRepository : IDisposable
	{
		Task<AlarmRuleDefinitionBinary> GetAlarmRuleDefinitionBinaryAsync( Guid uuid );
		Task<IImmutableList<AlarmRuleDefinition>> GetAlarmRuleDefinitionsAsync();
		Task AddAlarmRuleDefinitionBinaryAsync( AlarmRuleDefinitionBinary binary );
		Task UpdateAlarmRuleDefinitionBinaryAsync( AlarmRuleDefinitionBinary binary );
		Task DeleteAlarmRuleDefinitionBinaryAsync( Guid uuid );
		Task<bool> IsAvailableAsync();
	}
}
