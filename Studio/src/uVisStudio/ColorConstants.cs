/*
 * Supplies the studio's colors as methods that return brushes, for window, dialog, menu, category
 * and selection backgrounds. One of them returns a System.Drawing brush for code that draws
 * through Windows Forms.
 */
using VisTool;
using System.Windows;
using System.Windows.Media;

namespace uVisStudio
   {
	public static class ColorConstants
	{
		public static System.Windows.Media.Brush WindowBackGround()
		{
			return Brushes.White;
		}
		public static System.Windows.Media.Brush DialogWindowBackground()
		{
			// Each call builds a new SolidColorBrush, so callers never share one instance.
			return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(176, 196, 222));
		}
		public static System.Windows.Media.Brush MenuBackGround()
		{
			return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(198, 199, 216));
		}

		public static System.Windows.Media.Brush Background()
		{
			return Brushes.White;
		}

		public static System.Windows.Media.Brush Normal()
		{
			return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(230, 230, 230));

		}

		public static System.Windows.Media.Brush Selected()
		{
			return Brushes.LightBlue;
		}

		public static System.Windows.Media.Brush DrawAlwaysSelection()
		{
			return Brushes.LightBlue;
		}

		public static System.Windows.Media.Brush BoxEntityBackground()
		{
			return Brushes.White;
		}

		/// <summary>
		/// Unlike the others this returns a System.Drawing brush for GDI+ drawing, not a WPF brush.
		/// </summary>
		public static System.Drawing.Brush SelectRectangle()
		{
			return System.Drawing.Brushes.LightBlue;
		}

	}
}
