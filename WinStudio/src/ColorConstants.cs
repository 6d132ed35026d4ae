/*
 * Central palette of brushes for the studio's WPF windows, menus, selection states and entity
 * boxes, plus one System.Drawing brush for the WinForms selection rectangle. Colours taken from
 * the shared Brushes classes come back as the same predefined instances. The RGB colours build a
 * new SolidColorBrush on every call, so a caller can change one without affecting any other
 * caller.
 */
using System.Windows.Media;

namespace WinStudio
{
    public static class ColorConstants
    {
        public static System.Windows.Media.Brush WindowBackGround()
        {
            return Brushes.White;
        }
        public static System.Windows.Media.Brush DialogWindowBackground()
        {
            // Same RGB value as Normal(), but a separate method returning its own brush instance.
            return new SolidColorBrush(System.Windows.Media.Color.FromRgb(176, 196, 222));
        }
        public static System.Windows.Media.Brush MenuBackGround()
        {
            return new SolidColorBrush(System.Windows.Media.Color.FromRgb(70, 130, 180));
        }
        public static System.Windows.Media.Brush Background()
        {
            return Brushes.White;
        }
        public static System.Windows.Media.Brush Normal()
        {
            return new SolidColorBrush(System.Windows.Media.Color.FromRgb(176, 196, 222));
        }
        public static System.Windows.Media.Brush Selected()
        {
            return Brushes.CornflowerBlue;
        }
        public static System.Windows.Media.Brush DrawAlwaysSelection()
        {
            return Brushes.Blue;
        }
        public static System.Windows.Media.Brush BoxEntityBackground()
        {
            return Brushes.White;
        }
        public static System.Drawing.Brush SelectRectangle()
        {
            return System.Drawing.Brushes.CornflowerBlue;
        }
    }
}
