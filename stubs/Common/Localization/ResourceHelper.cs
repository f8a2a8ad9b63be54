// Stand-in replacement for the resource helper of the outside localization library: reads the
// project's own .resx resources through a ResourceManager for the given type.
using System;
using System.Globalization;
using System.Resources;

namespace Zenlelio.WELVIREL.PiWeb.Common.Localization
{
	public static class ResourceHelper
	{
		public static string Get<T>( string key )
		{
			return Get( typeof( T ), key );
		}

		public static string Get( Type resourceType, string key )
		{
			return new ResourceManager( resourceType ).GetString( key );
		}

		public static string Get( Type resourceType, string key, CultureInfo culture )
		{
			return new ResourceManager( resourceType ).GetString( key, culture );
		}

		/// <summary>
		/// The resource text with its placeholders ({0}, {1}, ...) filled with the arguments.
		/// </summary>
		public static string Format( Type resourceType, string key, params object[] args )
		{
			return string.Format( CultureInfo.CurrentCulture, Get( resourceType, key ), args );
		}
	}
}
