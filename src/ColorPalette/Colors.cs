/*
 * Supplies fixed RGBA colours as CCColor4B values, each built fresh on every call, with components
 * from 0 to 255 and alpha 255 meaning fully opaque.
 */
namespace ColorPalette
{
	internal class Colors
	{
		/// <summary>
		/// Every component is zero, so alpha 0 makes the colour fully see-through whatever its RGB
		/// part.
		/// </summary>
		public static CocosSharp.CCColor4B Transparent ()
		{
			return new CocosSharp.CCColor4B (0, 0, 0, 0);
		}

		public static CocosSharp.CCColor4B Black ()
		{
			return new CocosSharp.CCColor4B (0, 0, 0, 255);
		}

		public static CocosSharp.CCColor4B DarkGray ()
		{
			return new CocosSharp.CCColor4B (85, 85, 85, 255);
		}

		public static CocosSharp.CCColor4B White ()
		{
			return new CocosSharp.CCColor4B (255, 255, 255, 255);
		}

		public static CocosSharp.CCColor4B Red ()
		{
			return new CocosSharp.CCColor4B (255, 0, 0, 255);
		}

		public static CocosSharp.CCColor4B Orange ()
		{
			return new CocosSharp.CCColor4B (255, 128, 0, 255);
		}

		public static CocosSharp.CCColor4B Green ()
		{
			return new CocosSharp.CCColor4B (0, 255, 0, 255);
		}

		public static CocosSharp.CCColor4B LightGray ()
		{
			return new CocosSharp.CCColor4B (170, 170, 170, 255);
		}

		/// <summary>
		/// Returns the same components as LightGray.
		/// </summary>
		public static CocosSharp.CCColor4B Silver ()
		{
			return new CocosSharp.CCColor4B (170, 170, 170, 255);
		}
	}
}
