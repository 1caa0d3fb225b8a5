using System.Windows;
using System.Windows.Media;

namespace BelteZo.Tools
{
    /// <summary>
    /// Makes the application look the same whatever theme the user chose on the phone.
    /// </summary>
    public static class ForceTheme
    {
        /// <summary>
        /// Sets the theme colours and brushes of the application's resources to the dark theme's.
        /// </summary>
        public static void ForceDarkTheme(Application application)
        {
            SetColor(application, "PhoneForeground", Colors.White);
            SetColor(application, "PhoneBackground", Colors.Black);
            SetColor(application, "PhoneContrastForeground", Colors.Black);
            SetColor(application, "PhoneContrastBackground", Colors.White);
            SetColor(application, "PhoneDisabled", Color.FromArgb(102, 255, 255, 255));
            SetColor(application, "PhoneSubtle", Color.FromArgb(153, 255, 255, 255));
            SetColor(application, "PhoneChrome", Color.FromArgb(255, 31, 31, 31));
        }

        private static void SetColor(Application application, string name, Color color)
        {
            application.Resources[name + "Color"] = color;
            application.Resources[name + "Brush"] = new SolidColorBrush(color);
        }
    }
}
