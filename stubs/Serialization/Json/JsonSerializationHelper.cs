// Stand-in replacement for the JSON serialization helper of the outside serialization library
// (Newtonsoft.Json under it).
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Zenlelio.WELVIREL.PiWeb.Serialization.Json
{
	public static class JsonSerializationHelper
	{
		/// <summary>
		/// An indented serializer with the given converters; enums are written by name.
		/// </summary>
		public static JsonSerializer CreateSerializer( params JsonConverter[] converters )
		{
			var serializer = new JsonSerializer { Formatting = Formatting.Indented };
			foreach( var converter in converters )
				serializer.Converters.Add( converter );
			serializer.Converters.Add( new StringEnumConverter() );
			return serializer;
		}

		/// <summary>
		/// Reads one value of <typeparamref name="T"/> from the stream; the stream stays open.
		/// </summary>
		public static T Deserialize<T>( Stream stream, JsonSerializer serializer )
		{
			using var reader = new StreamReader( stream, Encoding.UTF8, true, 4096, leaveOpen: true );
			using var jsonReader = new JsonTextReader( reader ) { CloseInput = false };
			return serializer.Deserialize<T>( jsonReader );
		}

		/// <summary>
		/// Writes the value to the stream as UTF-8 JSON; the stream stays open.
		/// </summary>
		public static void Serialize( Stream stream, object value, JsonSerializer serializer )
		{
			using var writer = new StreamWriter( stream, new UTF8Encoding( false ), 4096, leaveOpen: true );
			using var jsonWriter = new JsonTextWriter( writer ) { CloseOutput = false };
			serializer.Serialize( jsonWriter, value );
			jsonWriter.Flush();
		}
	}
}
