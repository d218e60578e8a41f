using System.Windows;
using System.Windows.Controls;

namespace AlveRen.WPF
{
    /// <summary>
    /// Lógica de interacción para SelleTraLogo.xaml
    /// </summary>
    public partial class SelleTraLogo : UserControl
    {
        public SelleTraLogo()
        {
            // Named canvases and paths stay null until InitializeComponent loads the XAML.
            InitializeComponent();
        }
    }
}
