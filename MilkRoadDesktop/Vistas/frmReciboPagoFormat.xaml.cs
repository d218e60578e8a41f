/*
 * Builds a printable payment receipt from a ReciboPago, filling the header, supplier data, a
 * per-day collection table, totals, discounts and footer in the constructor. Header and footer
 * lines come from Parametro settings and fall back to the current session entity's data when a
 * setting is blank. The static GetDiasRecoleccionCompletos expands the receipt period into one
 * entry per calendar day, so days without collections still print with zero liters.
 */
using MilkRoadModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MilkRoadDesktop.Vistas
{
    public partial class frmReciboPagoFormat : UserControl
    {
        /// <summary>
        /// Every field is filled once here. original picks the ORIGINAL or COPIA label, and
        /// vistaPrevia shows a watermark with the receipt state.
        /// </summary>
        public frmReciboPagoFormat(ReciboPago ReciboPagoActual, bool original, bool vistaPrevia = false)
        {
            InitializeComponent();

            // Without a session logo the image is collapsed so it takes no space.
            if (Sesion.LogoEmpresa == null)
            {
                imgLogo.Visibility = Visibility.Collapsed;
            }
            else
            {
                imgLogo.Source = Sesion.LogoEmpresa;
            }

            // Marca de agua en vista previa
            if (vistaPrevia)
            {
                lbMarcaAgua.Visibility = Visibility.Visible;
                lbMarcaAgua.Text = "VISTA PREVIA\r\n" + ReciboPagoActual.Estado;
            }
            else
            {
                lbMarcaAgua.Visibility = Visibility.Collapsed;
            }

            // Header
            lbHeaderL1.Text = !string.IsNullOrWhiteSpace(Parametro.ReciboHeaderL1) ? Parametro.ReciboHeaderL1 : "Nit. " + Sesion.UsuarioActual.Entidad.Identificacion;
            lbHeaderL2.Text = !string.IsNullOrWhiteSpace(Parametro.ReciboHeaderL2) ? Parametro.ReciboHeaderL2 : Sesion.UsuarioActual.Entidad.DatosAux1;
            lbHeaderL3.Text = Parametro.ReciboHeaderL3;
            lbHeaderL3.Visibility = string.IsNullOrWhiteSpace(Parametro.ReciboHeaderL3) ? Visibility.Collapsed : Visibility.Visible;
            lbNumeroRecibo.Text = ReciboPagoActual.NombreRecibo + " (" + (original ? "ORIGINAL" : "COPIA") + ")";

            // Datos del recibo de pago
            lbNombreProveedor.Text = ReciboPagoActual.Proveedor.NombreCompleto;
            lbIdentificacion.Text = ReciboPagoActual.Proveedor.IdentificacionCompleta;
            lbTelefono.Text = ReciboPagoActual.Proveedor.Telefono;
            lbRuta.Text = ReciboPagoActual.Proveedor.Ruta.Nombre;
            // A default DateTime, whose year is 1, takes the NO GENERADO branch.
            if (ReciboPagoActual.FechaGenera.Year > 1991)
            {
                lbFechaPago.Text = ReciboPagoActual.FechaGenera.ToString("dd/MM/yyyy");
            }
            else
            {
                lbFechaPago.Text = "NO GENERADO";
            }
            // Only the day numbers and the start month are shown; a period from the 16th to the
            // 31st gives "16 - 31 de " plus PeriodoInicio's month name, upper-cased, in the
            // current culture.
            lbPeriodo.Text = ReciboPagoActual.PeriodoInicio.ToString("dd") + " - " + ReciboPagoActual.PeriodoFin.ToString("dd") + " de " + ReciboPagoActual.PeriodoInicio.ToString("MMMM").ToUpper();
            // C0 formats as current-culture currency with no decimals.
            lbValorLitro.Text = ReciboPagoActual.ValorLitro.ToString("C0");

            lbListaFechas.Text = "";
            lbListaLitros.Text = "";

            // Dates and liters are appended in the same loop so both columns stay line-aligned.
            foreach (Recoleccion recoleccion in GetDiasRecoleccionCompletos(ReciboPagoActual))
            {
                lbListaFechas.Text += recoleccion.FechaRecoleccionTextoDia + "\r\n";
                lbListaLitros.Text += recoleccion.CantidadLitrosText + "\r\n";
            }

            lbCantLitros.Text = ReciboPagoActual.CantidadLitros.ToString("#,##0.00");
            lbSubtotal.Text = ReciboPagoActual.ValorLitrosTotal.ToString("C0");
            lbFNG.Text = ReciboPagoActual.ValorFNG.ToString("C0");
            lbRetencion.Text = ReciboPagoActual.ValorRetencion.ToString("C0");
            lbTotalPagar.Text = ReciboPagoActual.ValorTotal.ToString("C0");

            // Descuentos aplicados (resumen)
            bool tieneDescuentos = ReciboPagoActual.ReciboDescuentos != null && ReciboPagoActual.ReciboDescuentos.Count > 0;
            pnlDescuentosContent.Visibility = tieneDescuentos ? Visibility.Visible : Visibility.Collapsed;

            if (tieneDescuentos)
            {
                lbListaDescuentos.Text = "";

                lbListaDescuentosValores.Text = "";

                foreach (var descuento in ReciboPagoActual.ReciboDescuentos)
                {
                    lbListaDescuentos.Text += descuento.Texto + "\r\n";
                    lbListaDescuentosValores.Text += descuento.ValorAplicado.ToString("C0") + "\r\n";
                }
            }

            // Footer
            lbFooterL1.Text = !string.IsNullOrWhiteSpace(Parametro.ReciboFooterL1) ? Parametro.ReciboFooterL1 : Sesion.UsuarioActual.Entidad.DatosAux2;
            // This is checked after the fallback, so the line hides only when both the parameter
            // and the entity value are blank.
            lbFooterL1.Visibility = string.IsNullOrWhiteSpace(lbFooterL1.Text) ? Visibility.Collapsed : Visibility.Visible;
            lbFooterL2.Text = Parametro.ReciboFooterL2;
            lbFooterL2.Visibility = string.IsNullOrWhiteSpace(Parametro.ReciboFooterL2) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Walks every day from PeriodoInicio to PeriodoFin inclusive, matching on the date alone,
        /// and adds that day's collection or a zero-liter placeholder. For example, days 1 to 3
        /// with a collection only on day 2 yield three entries. An end before the start yields an
        /// empty list.
        /// </summary>
        public static List<Recoleccion> GetDiasRecoleccionCompletos(ReciboPago reciboPago)
        {
            List<Recoleccion> recolecciones = new List<Recoleccion>();

            DateTime fechaIteracion = reciboPago.PeriodoInicio;
            // The bound compares full timestamps, so the last day is included only when
            // PeriodoFin's time of day is not earlier than PeriodoInicio's.
            while (fechaIteracion <= reciboPago.PeriodoFin)
            {
                if (reciboPago.ReciboRecolecciones.Where(r => r.FechaRecoleccion.Date == fechaIteracion.Date).Count() > 0)
                {
                    // When several collections fall on one day, only the first is listed.
                    recolecciones.Add(reciboPago.ReciboRecolecciones.FirstOrDefault(r => r.FechaRecoleccion.Date == fechaIteracion.Date));
                }
                else
                {
                    recolecciones.Add(new Recoleccion { FechaRecoleccion = fechaIteracion, CantidadLitros = 0 });
                }
                fechaIteracion = fechaIteracion.AddDays(1);
            }

            // Entries are already built in date order, and the sort keeps that order.
            return recolecciones.OrderBy(r => r.FechaRecoleccion).ToList();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
