// Stand-in replacement for the configuration framework: a storage that loads a configuration from
// the first of its locations that holds it, and the stream converters the locations read with.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace Zenlelio.WELVIREL.PiWeb.ConfigurationFramework
{
	/// <summary>A place a configuration can be kept.</summary>
	public interface IConfigurationLocation
	{
		/// <summary>Loads the configuration; not found when the location does not hold it.</summary>
		Task<(bool Found, T Configuration)> TryLoadAsync<T>( CancellationToken cancellationToken = default ) where T : class;
	}

	public sealed class ConfigurationStorage
	{
		private readonly List<IConfigurationLocation> _Locations = new List<IConfigurationLocation>();

		public void AddLocation( IConfigurationLocation location )
		{
			_Locations.Add( location ?? throw new ArgumentNullException( nameof( location ) ) );
		}

		/// <summary>
		/// Loads the configuration from the first location that holds a readable one; where none
		/// does, fails and gives <paramref name="defaultConfiguration"/>.
		/// </summary>
		public async Task<(bool Success, T Configuration)> TryLoadConfigurationAsync<T>( T defaultConfiguration ) where T : class
		{
			foreach( var location in _Locations )
			{
				try
				{
					var (found, configuration) = await location.TryLoadAsync<T>().ConfigureAwait( false );
					if( found && configuration != null )
						return ( true, configuration );
				}
				catch( Exception e ) when( e is JsonException || e is IOException || e is NotSupportedException )
				{
					// An unreadable configuration counts as none; the next location may hold one.
				}
			}

			return ( false, defaultConfiguration );
		}
	}
}

namespace Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.StreamConverters
{
	/// <summary>Reads a configuration from a stream.</summary>
	public interface IStreamConverter
	{
		T Read<T>( Stream stream );
	}

	/// <summary>Reads JSON (property names ignoring case, enum values by name) with System.Text.Json.</summary>
	public sealed class TextJsonStreamConverter : IStreamConverter
	{
		private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
		{
			PropertyNameCaseInsensitive = true,
			Converters = { new JsonStringEnumConverter() }
		};

		public T Read<T>( Stream stream )
		{
			return JsonSerializer.Deserialize<T>( stream ?? throw new ArgumentNullException( nameof( stream ) ), Options );
		}
	}
}
