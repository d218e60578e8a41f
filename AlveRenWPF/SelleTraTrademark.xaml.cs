using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace AlveRen.WPF
{
    /// <summary>
    /// Lógica de interacción para SelleTraTrademark.xaml
    /// </summary>
    public partial class SelleTraTrademark : UserControl
    {
        public object VentanaPadre { get; set; }

        public SelleTraTrademark()
        {
            InitializeComponent();
        }

        /// <summary>
        /// On .NET Framework, Process.Start hands a URL to the shell, so the default browser opens
        /// it.
        /// </summary>
        private void BtnSelleTra_Click(object sender, RoutedEventArgs e)
        {
            // Redirecciona al sitio web de SelleTra
            Process.Start("https://selletra.example/");
        }
    }
}
