// Stand-in replacement for the content hash of the outside common security library.
using System;
using System.Security.Cryptography;

namespace Zenlelio.WELVIREL.PiWeb.Common.Security.Cryptography
{
	/// <summary>
	/// SHA-256 hash of a binary content, written as a hex string; equal contents give equal hashes.
	/// </summary>
	public sealed class ContentHash : IEquatable<ContentHash>
	{
		private readonly string _Hex;

		private ContentHash( string hex )
		{
			_Hex = hex;
		}

		public static ContentHash Compute( byte[] content )
		{
			if( content == null ) throw new ArgumentNullException( nameof( content ) );
			return new ContentHash( Convert.ToHexString( SHA256.HashData( content ) ) );
		}

		/// <summary>
		/// Reads a hash from its hex string; a null or empty string means no hash and gives null.
		/// </summary>
		public static ContentHash FromString( string hash )
		{
			if( string.IsNullOrWhiteSpace( hash ) )
				return null;
			return new ContentHash( Convert.ToHexString( Convert.FromHexString( hash.Trim() ) ) );
		}

		public bool Equals( ContentHash other ) => other != null && _Hex == other._Hex;
		public override bool Equals( object obj ) => Equals( obj as ContentHash );
		public override int GetHashCode() => _Hex.GetHashCode();
		public override string ToString() => _Hex;
	}
}
