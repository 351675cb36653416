/*
 * Holds the shared palette as static colors. Color.FromHex parses each hex string once, when the
 * class is first used, so every page that references a field gets the same value.
 */
using Xamarin.Forms;

namespace GaltaRo.Shared
{
	public class Colors
	{
		static public readonly Color BackgroundColor = Color.FromHex("FFFFFF");
		static public readonly Color LabelBackgroundColor = Color.Transparent;
		static public readonly Color LabelTextColor = Color.FromHex("3F7833");
		static public readonly Color LabelWhiteTextColor = Color.FromHex("FFFFFF");
		static public readonly Color LightBackgroundColor = Color.FromHex("dddddd");
        static public readonly Color GreenBackgroundButton = Color.FromHex("194819");
		static public readonly Color BlueBackgroundButton = Color.FromHex("3b5998");
        static public readonly Color RedBackgroundButton = Color.IndianRed;

		/// <summary>
		/// Text and background colors come in pairs, one pair for info toasts and one for error
		/// toasts.
		/// </summary>
		static public readonly Color InfoToastTextColor = Color.FromHex("AE7112");
		static public readonly Color InfoToastBackgroundColor = Color.FromHex("EEE569");

		static public readonly Color ErrorToastTextColor = Color.White;
		static public readonly Color ErrorToastBackgroundColor = Color.FromHex("FF8161");

        static public readonly Color BarBackgroundColor = Color.FromHex("fae459");
        static public readonly Color BarTextColor = Color.FromHex("194819");

    }
}
