// Stand-in replacement for the alarm rule definition package of the outside packaging extension:
// a zip archive holding the definition as JSON, its icon and further content files.
using System;
using System.Collections.Immutable;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRuleDefinitions;
using Zenlelio.WELVIREL.PiWeb.Common.Security.Cryptography;

namespace Zenlelio.WELVIREL.PiWeb.Extensions.AlarmRuleDefinitionPackaging.Core
{
	/// <summary>
	/// An alarm rule definition with its content. As bytes it is a zip archive with the entry
	/// "definition.json", the entry "icon.png" when the definition has an icon, and one entry per
	/// content file. Reading bytes sets the definition's icon and its binary hash (of those bytes).
	/// </summary>
	public sealed class AlarmRuleDefinitionPackage
	{
		public const string DefinitionEntryName = "definition.json";
		public const string IconEntryName = "icon.png";

		// A fixed entry time keeps the bytes, and so the hash, equal for equal packages.
		private static readonly DateTimeOffset EntryTime = new DateTimeOffset( 2000, 1, 1, 0, 0, 0, TimeSpan.Zero );

		private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
		{
			Converters = { new StringEnumConverter() },
			Formatting = Formatting.Indented
		};

		public AlarmRuleDefinitionPackage( AlarmRuleDefinition definition, IImmutableDictionary<string, ImmutableArray<byte>> contents = null )
		{
			Definition = definition ?? throw new ArgumentNullException( nameof( definition ) );
			Contents = contents ?? ImmutableDictionary<string, ImmutableArray<byte>>.Empty;

			if( Contents.Keys.Any( name => string.IsNullOrWhiteSpace( name ) || name == DefinitionEntryName || name == IconEntryName ) )
				throw new ArgumentException( $"Content names must be given and differ from '{DefinitionEntryName}' and '{IconEntryName}'.", nameof( contents ) );
		}

		public Guid Uuid => Definition.Uuid;
		public AlarmRuleDefinition Definition { get; }
		public IImmutableDictionary<string, ImmutableArray<byte>> Contents { get; }

		public byte[] ToBytes()
		{
			using var stream = new MemoryStream();
			using( var archive = new ZipArchive( stream, ZipArchiveMode.Create, true ) )
			{
				WriteEntry( archive, DefinitionEntryName, Encoding.UTF8.GetBytes( JsonConvert.SerializeObject( Definition, JsonSettings ) ) );
				if( !Definition.Icon.IsDefaultOrEmpty )
					WriteEntry( archive, IconEntryName, Definition.Icon.ToArray() );
				foreach( var content in Contents.OrderBy( c => c.Key, StringComparer.Ordinal ) )
					WriteEntry( archive, content.Key, content.Value.IsDefault ? Array.Empty<byte>() : content.Value.ToArray() );
			}

			return stream.ToArray();
		}

		/// <summary>
		/// Reads a package; bytes that are no zip archive or lack a readable definition throw
		/// InvalidDataException.
		/// </summary>
		public static AlarmRuleDefinitionPackage FromBytes( byte[] bytes )
		{
			if( bytes == null ) throw new ArgumentNullException( nameof( bytes ) );

			using var archive = new ZipArchive( new MemoryStream( bytes ), ZipArchiveMode.Read );
			var entries = archive.Entries.ToImmutableDictionary( e => e.FullName, ReadEntry );

			if( !entries.TryGetValue( DefinitionEntryName, out var json ) )
				throw new InvalidDataException( $"The package has no '{DefinitionEntryName}'." );

			AlarmRuleDefinitionBuilder builder;
			try
			{
				builder = JsonConvert.DeserializeObject<AlarmRuleDefinitionBuilder>( Encoding.UTF8.GetString( json.AsSpan() ), JsonSettings );
			}
			catch( JsonException e )
			{
				throw new InvalidDataException( $"The package's '{DefinitionEntryName}' cannot be read.", e );
			}

			if( builder == null )
				throw new InvalidDataException( $"The package's '{DefinitionEntryName}' is empty." );

			builder.Icon = entries.TryGetValue( IconEntryName, out var icon ) ? icon : default;
			builder.BinaryHash = ContentHash.Compute( bytes );

			return new AlarmRuleDefinitionPackage( builder.ToImmutable(), entries.Remove( DefinitionEntryName ).Remove( IconEntryName ) );
		}

		private static void WriteEntry( ZipArchive archive, string name, byte[] content )
		{
			var entry = archive.CreateEntry( name, CompressionLevel.Optimal );
			entry.LastWriteTime = EntryTime;
			using var stream = entry.Open();
			stream.Write( content, 0, content.Length );
		}

		private static ImmutableArray<byte> ReadEntry( ZipArchiveEntry entry )
		{
			using var stream = entry.Open();
			using var buffer = new MemoryStream();
			stream.CopyTo( buffer );
			return buffer.ToArray().ToImmutableArray();
		}
	}
}
