using System.Reflection;
using System.Windows;

namespace LED.Control
{
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            version.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
