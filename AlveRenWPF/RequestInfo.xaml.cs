using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AlveRen.WPF
{
    /// <summary>
    /// Pide un valor dentro de Wind.Show: Aceptar cierra el diálogo con el texto escrito (la coma
    /// como punto decimal) y Cancelar con null.
    /// </summary>
    public partial class RequestInfo : UserControl
    {
        public enum TiposCampo
        {
            Decimal
        }

        public RequestInfo(string titulo, TiposCampo tipoCampo)
        {
            InitializeComponent();
            lbTitulo.Text = titulo;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            txbValor.Focus();
        }

        private void TxbValor_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Decimal: dígitos con a lo más un separador.
            string texto = txbValor.Text.Insert(txbValor.SelectionStart, e.Text);
            e.Handled = !Regex.IsMatch(texto, "^[0-9]*[.,]?[0-9]*$");
        }

        private void BtnAceptar_Click(object sender, RoutedEventArgs e)
        {
            Wind.Close(txbValor.Text.Replace(',', '.').Trim(), this);
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            Wind.Close(null, this);
        }
    }
}
