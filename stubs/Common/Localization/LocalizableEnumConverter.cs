// Stand-in replacement for the localizable enum type converter of the outside localization library.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace Zenlelio.WELVIREL.PiWeb.Common.Localization
{
	/// <summary>
	/// Shows an enum value as the text of the resource "{EnumName}_{Value}" of the enum's own
	/// resources, or as its name when there is none.
	/// </summary>
	public class LocalizableEnumConverter : EnumConverter
	{
		public LocalizableEnumConverter( Type type ) : base( type )
		{
		}

		public override object ConvertTo( ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType )
		{
			if( destinationType == typeof( string ) && value != null && value.GetType() == EnumType )
			{
				try
				{
					var text = new ResourceManager( EnumType ).GetString( $"{EnumType.Name}_{value}", culture );
					if( text != null )
						return text;
				}
				catch( MissingManifestResourceException )
				{
				}
			}

			return base.ConvertTo( context, culture, value, destinationType );
		}
	}
}
