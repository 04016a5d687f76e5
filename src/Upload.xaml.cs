using System.Windows;

namespace LED.Control
{
    public partial class Upload : Window
    {
        public Upload()
        {
            InitializeComponent();
        }
    }
}
