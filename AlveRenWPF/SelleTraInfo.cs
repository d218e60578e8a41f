/*
 * A user control whose two click handlers each pass a fixed web address to Process.Start, so a
 * click opens that address outside the application.
 */
using System.Windows;
using System.Windows.Controls;

namespace AlveRen.WPF
{
    /// <summary>
    /// Lógica de interacción para SelleTraInfo.xaml
    /// </summary>
    public partial class SelleTraInfo : UserControl
    {
        public SelleTraInfo()
        {
            InitializeComponent();
        }


        private void BtnWhatsapp_Click(object sender, RoutedEventArgs e)
        {
            // The address goes straight to Process.Start, so changing the destination means
            // editing this literal.
            System.Diagnostics.Process.Start("https://wa.me/15550100000");
        }

        private void BtnWebsite_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://vendor.example/");
        }
    }
}
