using System.Windows;

namespace LED.Control
{
    public partial class Settings : Window
    {
        public Settings()
        {
            InitializeComponent();
        }
    }
}
