using System.Windows;

namespace LED.Control
{
    public partial class Flash : Window
    {
        public Flash()
        {
            InitializeComponent();
        }
    }
}
