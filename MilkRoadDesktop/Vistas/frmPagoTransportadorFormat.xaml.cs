/*
 * Fills a carrier payment receipt from PagoActual when the control loads, so PagoActual,
 * EsOriginal and VistaPrevia must be set before it is shown. Header and footer lines take the
 * configured Parametro text when it is not blank and otherwise fall back to data from the
 * logged-in user's entity. A watermark appears only in preview mode, and detailed discounts are
 * written into two parallel text blocks, one for descriptions and one for amounts.
 */
using MilkRoadModel;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MilkRoadDesktop.Vistas
{
    /// <summary>
    /// Comprobante visual de pago a transportador.
    /// </summary>
    public partial class frmPagoTransportadorFormat : UserControl
    {
        public PagoTransportador PagoActual { get; set; }
        public bool EsOriginal { get; set; } = true;
        public bool VistaPrevia { get; set; } = false;

        public frmPagoTransportadorFormat()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // With no payment assigned nothing is filled, so every label keeps its XAML default.
            if (PagoActual == null) return;

            // 1. Logo
            if (Sesion.LogoEmpresa == null) { imgLogo.Visibility = Visibility.Collapsed; } else { imgLogo.Source = Sesion.LogoEmpresa; }

            // 2. Marca Agua
            if (VistaPrevia)
            {
                lbMarcaAgua.Visibility = Visibility.Visible;
                // The watermark's second line shows the payment state.
                lbMarcaAgua.Text = "VISTA PREVIA" + Environment.NewLine + PagoActual.Estado;
            }
            else { lbMarcaAgua.Visibility = Visibility.Collapsed; }

            // 3. Encabezado
            lbHeaderL1.Text = !String.IsNullOrWhiteSpace(Parametro.ReciboHeaderL1) ? Parametro.ReciboHeaderL1 : "Nit. " + Sesion.UsuarioActual.Entidad.Identificacion;
            lbHeaderL2.Text = !String.IsNullOrWhiteSpace(Parametro.ReciboHeaderL2) ? Parametro.ReciboHeaderL2 : Sesion.UsuarioActual.Entidad.DatosAux1;
            lbHeaderL3.Text = Parametro.ReciboHeaderL3;
            lbHeaderL3.Visibility = String.IsNullOrWhiteSpace(Parametro.ReciboHeaderL3) ? Visibility.Collapsed : Visibility.Visible;
            // For example, NombrePago "P-12" with EsOriginal false shows "P-12 (COPIA)".
            lbNumeroPago.Text = PagoActual.NombrePago + " (" + (EsOriginal ? "ORIGINAL" : "COPIA") + ")";

            // 4. Datos Transportador
            lbNombreTransportador.Text = PagoActual.Transportador?.Nombre ?? "";
            lbDocumento.Text = PagoActual.Transportador?.Login ?? "";
            // A null Transportador makes IsNullOrWhiteSpace true, so the dereference in the else
            // branch is never reached.
            lbModalidad.Text = String.IsNullOrWhiteSpace(PagoActual.Transportador?.ModalidadPago) ? "Sin definir" : PagoActual.Transportador.ModalidadPago;
            // Years up to 1991, including the DateTime default of year 1, are treated as not yet
            // generated.
            lbFechaPago.Text = PagoActual.FechaGenera.Year > 1991 ? PagoActual.FechaGenera.ToString("dd/MM/yyyy") : "NO GENERADO";
            // Only the day numbers and the start month are shown, using the current culture's
            // month name, so a period that spans two months still names just the first month.
            lbPeriodo.Text = PagoActual.PeriodoInicio.ToString("dd") + " - " + PagoActual.PeriodoFin.ToString("dd") + " de " + PagoActual.PeriodoInicio.ToString("MMMM").ToUpper();

            // 5. Totales
            lbValorBase.Text = PagoActual.ValorBase.ToString("C0");
            // "C0" is the current culture's currency format with no decimals.
            lbRetFuente.Text = PagoActual.ValorRetFuente.ToString("C0");
            lbReteica.Text = PagoActual.ValorReteica.ToString("C0");
            lbOtrosDescuentos.Text = PagoActual.ValorOtrosDescuentos.ToString("C0");
            lbTotalPagar.Text = PagoActual.ValorTotal.ToString("C0");

            // 6. Descuentos detallados
            bool hayDescuentos = PagoActual.PagoDescuentos != null && PagoActual.PagoDescuentos.Count > 0;
            pnlDescuentosContent.Visibility = hayDescuentos ? Visibility.Visible : Visibility.Collapsed;

            if (hayDescuentos)
            {
                // The text is cleared before appending so that a repeated Loaded event does not
                // duplicate lines.
                lbListaDescuentos.Text = "";
                lbListaDescuentosValores.Text = "";
                foreach (ReciboDescuentoResumen pd in PagoActual.PagoDescuentos)
                {
                    // Each discount adds exactly one line to both blocks, which keeps descriptions
                    // aligned with their amounts.
                    lbListaDescuentos.Text += pd.Texto + "\r\n";
                    lbListaDescuentosValores.Text += pd.ValorAplicado.ToString("C0") + "\r\n";
                }
            }

            // 7. Footer
            lbFooterL1.Text = !String.IsNullOrWhiteSpace(Parametro.ReciboFooterL1) ? Parametro.ReciboFooterL1 : Sesion.UsuarioActual.Entidad.DatosAux2;
            lbFooterL1.Visibility = String.IsNullOrWhiteSpace(lbFooterL1.Text) ? Visibility.Collapsed : Visibility.Visible;
            lbFooterL2.Text = Parametro.ReciboFooterL2;
            lbFooterL2.Visibility = String.IsNullOrWhiteSpace(Parametro.ReciboFooterL2) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
