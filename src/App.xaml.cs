using System.Globalization;
using System.Windows;

namespace LED.Control
{
    public partial class App : Application
    {
        public static CultureInfo Language { get; } = CultureInfo.CurrentUICulture;
    }
}
