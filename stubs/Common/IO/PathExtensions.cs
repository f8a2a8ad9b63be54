// Stand-in replacement for the path helpers of the outside common IO library.
using System.IO;

namespace Zenlelio.WELVIREL.PiWeb.Common.IO
{
	public static class PathExtensions
	{
		/// <summary>
		/// The full path without trailing separators, so two spellings of one path are equal.
		/// </summary>
		public static string NormalizePath( this string path )
		{
			return Path.TrimEndingDirectorySeparator( Path.GetFullPath( path ) );
		}
	}
}
