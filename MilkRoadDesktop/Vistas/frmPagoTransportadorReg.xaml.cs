/*
 * Builds, shows or saves one transporter payment for a period, with withholdings and advance
 * installments subtracted from a base value. The Loaded handler picks one of three modes: a
 * read-only view of a saved PagoTransportador, a new payment for a preset transporter and period,
 * or a new payment where both are chosen in combo boxes. In the new-payment modes the base value
 * is computed from collections by liters or by days worked, and the pending installments are
 * loaded with the first one of each advance ticked. Every change to the base text or the ticks
 * recomputes the totals. Saving rebuilds the same figures, verifies the payment, asks for
 * confirmation and stores it together with the ticked installments.
 */
using AlveRen.Sql;
using AlveRen.WPF;
using MilkRoadDesktop.Servicios;
using MilkRoadModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MilkRoadDesktop.Vistas
{
    public partial class frmPagoTransportadorReg : UserControl
    {
        public const int ModalAncho = 750;
        public const int ModalAlto = 800;

        public PagoTransportador PagoActual { get; set; }
        public Usuario TransportadorActual { get; set; }
        public Periodo PeriodoActual { get; set; }

        /// <summary>
        /// Installments shown in lstAnticipos, replaced on each load; only items with Seleccionado
        /// set count toward totals and are sent on save. It starts empty, so totals computed before
        /// any load sum no discounts.
        /// </summary>
        private List<AnticipoDetalle> AnticiposPendientes = new List<AnticipoDetalle>();

        public frmPagoTransportadorReg()
        {
            InitializeComponent();
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The overlay is removed in the finally block, so it also clears when loading fails.
            Loading.SetCargando(this);
            try
            {
                // Runs off the UI thread before any branch, so the withholding calculations used
                // later run only after it has finished.
                await Task.Run(() =>
                {
                    Parametro.CargarParametros();
                });

                // Saved-payment mode: the base is locked and stored discounts replace the pending
                // list. Save is hidden and print is shown, and totals come from stored amounts
                // rather than being recalculated.
                if (PagoActual != null)
                {
                    // The payment code is zero-padded to five digits, e.g. 42 becomes "#00042".
                    MostrarHeaderInfo(PagoActual.Transportador, PagoActual.Estado, "#" + PagoActual.CodigoPago.ToString().PadLeft(5, '0'), PagoActual.NombrePeriodo);
                    MostrarModalidad(PagoActual.Transportador);
                    txbValorBase.Text = PagoActual.ValorBase.ToString();
                    txbValorBase.IsEnabled = false;

                    lstDescuentosAplicados.ItemsSource = PagoActual.PagoDescuentos;
                    lstDescuentosAplicados.Visibility = Visibility.Visible;

                    lstAnticipos.Visibility = Visibility.Collapsed;
                    lbSinAnticipos.Visibility = Visibility.Collapsed;
                    btnGuardar.Visibility = Visibility.Collapsed;
                    btnImprimir.Visibility = Visibility.Visible;

                    ActualizarTotalesDesdeExistente();
                }
                else if (TransportadorActual != null && PeriodoActual != null)
                {
                    // Preset mode: the header shows PENDIENTE and the base is calculated only when
                    // the transporter has a modality; otherwise the user types it.
                    MostrarHeaderInfo(TransportadorActual, "PENDIENTE", null, PeriodoActual.Nombre);
                    MostrarModalidad(TransportadorActual);
                    lstAnticipos.Visibility = Visibility.Visible;
                    lstDescuentosAplicados.Visibility = Visibility.Collapsed;
                    btnGuardar.Visibility = Visibility.Visible;
                    btnImprimir.Visibility = Visibility.Collapsed;
                    // Installments are loaded first, so their totals exist before the base value
                    // is filled in.
                    await CargarAnticipos(TransportadorActual);
                    if (!string.IsNullOrWhiteSpace(TransportadorActual.ModalidadPago))
                        await CalcularValorBase(TransportadorActual, PeriodoActual);
                }
                else
                {
                    // Selection mode: the header panel is swapped for the combo boxes, and the
                    // base and installments load when a selection changes.
                    pnlDatosInfo.Visibility = Visibility.Collapsed;
                    pnlDatosSeleccion.Visibility = Visibility.Visible;

                    var transportadores = await Task.Run(() =>
                        Consultas.GetTransportadores());

                    var periodos = await Task.Run(() =>
                        Periodo.GetPeriodosPorAño(DateTime.Now.Year, TipoPeriodo.Quincena));
                    var periodosAnterior = await Task.Run(() =>
                        Periodo.GetPeriodosPorAño(DateTime.Now.Year - 1, TipoPeriodo.Quincena));
                    // Adds the first two periods returned for the previous year; this needs at
                    // least two there, otherwise the index fails and the catch shows the error.
                    // Insert order does not matter because the list is re-sorted newest first.
                    periodos.Insert(0, periodosAnterior[0]);
                    periodos.Insert(0, periodosAnterior[1]);
                    periodos = periodos.OrderByDescending(p => p.FechaInicio).ToList();

                    cbxTransportador.ItemsSource = transportadores;
                    cbxPeriodo.ItemsSource = periodos;

                    lstAnticipos.Visibility = Visibility.Visible;
                    lstDescuentosAplicados.Visibility = Visibility.Collapsed;
                    btnGuardar.Visibility = Visibility.Visible;
                    btnImprimir.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                // On failure the form stays as far as it got, with the error text shown.
                Mensaje.Show("Error al cargar el formulario: " + ex.Message, "Error");
            }
            finally
            {
                Loading.RemoveCargando(this);
            }
        }

        private void MostrarHeaderInfo(Usuario transportador, string estado, string doc, string periodo)
        {
            pnlDatosInfo.Visibility = Visibility.Visible;
            pnlDatosSeleccion.Visibility = Visibility.Collapsed;

            // Null values fall back to defaults, so a new payment without a code shows an empty
            // document label.
            lbEstado.Text = estado ?? "PENDIENTE";
            lbDoc.Text = doc ?? "";
            lbNombreTransportador.Text = transportador?.Nombre ?? "Transportador";
            lbPeriodo.Text = periodo ?? "";
        }

        private async void CbxTransportador_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The modality label and the read-only state update before the slower load, so they
            // reflect the new choice even if the load fails.
            MostrarModalidad(cbxTransportador.SelectedItem as Usuario);
            await CargarValorBaseYAnticipos();
        }

        private async void CbxPeriodo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            await CargarValorBaseYAnticipos();
        }

        private void MostrarModalidad(Usuario transportador)
        {
            // With a modality the base box is read-only because CalcularValorBase fills it. A
            // modality other than LITROS or JORNADAS leaves the label text unchanged but still
            // locks the box.
            bool tieneModalidad = transportador != null && !string.IsNullOrWhiteSpace(transportador.ModalidadPago);
            txbValorBase.IsReadOnly = tieneModalidad;
            if (!tieneModalidad)
            {
                lbModalidad.Text = "Modalidad: sin definir — ingrese el Valor Base manualmente.";
                return;
            }
            if (transportador.ModalidadPago == "LITROS")
            {
                // "C0" formats as currency with no decimals in the current culture; a rate of zero
                // or less shows "(sin tarifa)".
                string tarifa = transportador.TarifaLitro > 0 ? transportador.TarifaLitro.ToString("C0") + "/litro" : "(sin tarifa)";
                lbModalidad.Text = $"Modalidad: LITROS — tarifa {tarifa}. El valor base se calcula automáticamente.";
            }
            else if (transportador.ModalidadPago == "JORNADAS")
            {
                string tarifa = transportador.TarifaJornada > 0 ? transportador.TarifaJornada.ToString("C0") + "/jornada" : "(sin tarifa)";
                lbModalidad.Text = $"Modalidad: JORNADAS — tarifa {tarifa}. El valor base se calcula automáticamente.";
            }
        }

        /// <summary>
        /// Called by both combo handlers, so either change reloads with whatever both combos now
        /// hold. Without a transporter nothing happens; without a period only installments load.
        /// </summary>
        private async Task CargarValorBaseYAnticipos()
        {
            Usuario transportador = cbxTransportador.SelectedItem as Usuario;
            Periodo periodo = cbxPeriodo.SelectedItem as Periodo;
            if (transportador == null) return;

            Loading.SetCargando(this);
            try
            {
                await CargarAnticipos(transportador);

                if (periodo != null && !string.IsNullOrWhiteSpace(transportador.ModalidadPago))
                    await CalcularValorBase(transportador, periodo);
            }
            catch (Exception ex)
            {
                Mensaje.Show("Error al calcular el valor base: " + ex.Message, "Error");
            }
            finally
            {
                Loading.RemoveCargando(this);
            }
        }

        /// <summary>
        /// LITROS: base = total liters × rate, e.g. 1200.5 L at 300 gives 360150. JORNADAS: base =
        /// number of distinct dates found in jornadas or collections × rate. Without a matching
        /// modality and a positive rate, the base stays 0.
        /// </summary>
        private async Task CalcularValorBase(Usuario transportador, Periodo periodo)
        {
            decimal valorBase = 0;
            List<DetalleDiaPago> diasDetalle = new List<DetalleDiaPago>();

            if (transportador.ModalidadPago == "LITROS" && transportador.TarifaLitro > 0)
            {
                decimal tarifa = transportador.TarifaLitro;
                var resultado = await Task.Run(() =>
                {
                    // The per-day list groups collections by calendar date, showing liters with
                    // one decimal and that day's liters × rate.
                    var recs = Consultas.GetRecoleccionesResueltasTransportador(transportador.Id, periodo.FechaInicio, periodo.FechaFin);
                    decimal total = recs.Sum(r => r.CantidadLitros);
                    var dias = recs
                        .GroupBy(r => r.FechaRecoleccion.Date)
                        .OrderBy(g => g.Key)
                        .Select(g => new DetalleDiaPago
                        {
                            Fecha = g.Key.ToString("dd/MM"),
                            Litros = g.Sum(r => r.CantidadLitros).ToString("N1") + " L",
                            Valor = (g.Sum(r => r.CantidadLitros) * tarifa).ToString("C0")
                        }).ToList();
                    return new ResultadoCalculoPago { Total = total, Dias = dias };
                });
                // Multiplies the summed liters outside the task; each day's value was already
                // computed inside it.
                valorBase = resultado.Total * tarifa;
                diasDetalle = resultado.Dias;
            }
            else if (transportador.ModalidadPago == "JORNADAS" && transportador.TarifaJornada > 0)
            {
                decimal tarifa = transportador.TarifaJornada;
                var resultado = await Task.Run(() =>
                {
                    var jornadas = Consultas.GetJornadasTransportador(transportador.Id, periodo.FechaInicio, periodo.FechaFin);
                    var recs = Consultas.GetRecoleccionesResueltasTransportador(transportador.Id, periodo.FechaInicio, periodo.FechaFin);
                    // A date counts once even with both a jornada and a collection, e.g. jornadas
                    // on the 1st and 2nd plus a collection on the 2nd and 3rd give 3 days, and at
                    // 50000 each a base of 150000.
                    var dias = jornadas.Select(j => j.Fecha.Date)
                        .Union(recs.Select(r => r.FechaRecoleccion.Date))
                        .Distinct()
                        .OrderBy(d => d)
                        .ToList();
                    return new ResultadoCalculoPago
                    {
                        Total = dias.Count,
                        Dias = dias.Select(d => new DetalleDiaPago
                        {
                            Fecha = d.ToString("dd/MM"),
                            Litros = null,
                            Valor = tarifa.ToString("C0")
                        }).ToList()
                    };
                });
                valorBase = resultado.Total * tarifa;
                diasDetalle = resultado.Dias;
            }

            // When nothing is computed, txbValorBase shows 0, so no amount from a previous driver
            // stays in it, and the day list is hidden.
            if (valorBase > 0)
            {
                // "F2" uses the current culture, so the separator may be a comma; ParseDecimal
                // turns it back into a dot when the totals read this text.
                txbValorBase.Text = valorBase.ToString("F2");
                lstDiasDetalle.ItemsSource = diasDetalle;
                lstDiasDetalle.Visibility = Visibility.Visible;
            }
            else
            {
                txbValorBase.Text = valorBase.ToString("F2");
                lstDiasDetalle.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Replaces the list and, for each advance, ticks only its lowest-numbered installment with
        /// its full Valor applied. The others keep whatever state the query returned.
        /// </summary>
        private async Task CargarAnticipos(Usuario transportador)
        {
            var anticipos = await Task.Run(() =>
                Consultas.GetCuotasPendientes("TRANSPORTADOR", transportador.Id));
            AnticiposPendientes = anticipos;

            // Grouping by Anticipo.Id requires every installment to carry its Anticipo.
            foreach (var g in AnticiposPendientes.GroupBy(d => d.Anticipo.Id))
            {
                var primera = g.OrderBy(d => d.NumeroCuota).FirstOrDefault();
                if (primera != null)
                {
                    primera.Seleccionado = true;
                    primera.ValorAplicado = primera.Valor;
                }
            }

            // The empty label is shown only when the query returns no installments.
            lbSinAnticipos.Visibility = AnticiposPendientes.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            lstAnticipos.ItemsSource = AnticiposPendientes;
            ActualizarTotales();
        }

        /// <summary>
        /// Recomputes from the current ticks each time.
        /// </summary>
        private void ChkAnticipo_Changed(object sender, RoutedEventArgs e)
        {
            ActualizarTotales();
        }

        /// <summary>
        /// Re-reads the base text on every edit, so totals follow typing.
        /// </summary>
        private void TxbValor_TextChanged(object sender, TextChangedEventArgs e)
        {
            ActualizarTotales();
        }

        /// <summary>
        /// total = base − retención en la fuente − reteica − applied values of ticked installments.
        /// Both withholdings are derived from the parsed base. The result is not limited to zero,
        /// so large discounts give a negative total.
        /// </summary>
        private void ActualizarTotales()
        {
            decimal valorBase = ParseDecimal(txbValorBase.Text);
            decimal retFuente = Parametro.CalcularRetFuente(valorBase);
            decimal reteica = Parametro.CalcularReteica(valorBase);
            decimal descuentos = AnticiposPendientes.Where(a => a.Seleccionado).Sum(a => a.ValorAplicado);
            decimal totalDescuentos = retFuente + reteica + descuentos;
            decimal total = valorBase - totalDescuentos;

            lbValorBase.Text = valorBase.ToString("C0");
            lbRetFuente.Text = retFuente.ToString("C0");
            lbReteica.Text = reteica.ToString("C0");
            lbDescuentos.Text = descuentos.ToString("C0");
            lbTotalDescuentos.Text = totalDescuentos.ToString("C0");
            // Both total-discount labels receive the same amount.
            lbTotalDescuentosPagar.Text = totalDescuentos.ToString("C0");
            lbTotal.Text = total.ToString("C0");
        }

        /// <summary>
        /// Shows only stored figures; the total is the stored ValorTotal, not recomputed from the
        /// parts.
        /// </summary>
        private void ActualizarTotalesDesdeExistente()
        {
            decimal retFuente = PagoActual.ValorRetFuente;
            decimal reteica = PagoActual.ValorReteica;
            decimal descuentos = PagoActual.ValorOtrosDescuentos;
            decimal totalDescuentos = retFuente + reteica + descuentos;

            lbValorBase.Text = PagoActual.ValorBase.ToString("C0");
            lbRetFuente.Text = retFuente.ToString("C0");
            lbReteica.Text = reteica.ToString("C0");
            lbDescuentos.Text = descuentos.ToString("C0");
            lbTotalDescuentos.Text = totalDescuentos.ToString("C0");
            lbTotalDescuentosPagar.Text = totalDescuentos.ToString("C0");
            lbTotal.Text = PagoActual.ValorTotal.ToString("C0");
        }

        private void btnImprimir_Click(object sender, RoutedEventArgs e)
        {
            // The print form gets the same saved payment; this button is visible only in
            // saved-payment mode.
            frmPagoTransportadorPrint print = new frmPagoTransportadorPrint();
            print.PagoActual = PagoActual;
            Wind.Show(print, "Comprobante " + PagoActual.NombrePago, this, 900, 700, true, false, false);
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Closes with a null result, unlike a successful save, which closes with the new
            // payment.
            Wind.Close(null, this);
        }

        private async void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // Preset values take priority over the combo selections.
            Usuario transportador = TransportadorActual ?? cbxTransportador.SelectedItem as Usuario;
            Periodo periodo = PeriodoActual ?? cbxPeriodo.SelectedItem as Periodo;

            if (transportador == null)
            {
                Mensaje.Show("Seleccione un Transportador.", "Datos Inválidos");
                return;
            }
            if (periodo == null)
            {
                Mensaje.Show("Seleccione un Periodo.", "Datos Inválidos");
                return;
            }

            // Recomputes with the same formulas as ActualizarTotales instead of reading the
            // labels, so the stored amounts match what was shown for the same base text.
            decimal valorBase = ParseDecimal(txbValorBase.Text);
            var seleccionados = AnticiposPendientes.Where(a => a.Seleccionado).ToList();
            decimal valorDescuentos = seleccionados.Sum(a => a.ValorAplicado);
            decimal retFuente = Parametro.CalcularRetFuente(valorBase);
            decimal reteica = Parametro.CalcularReteica(valorBase);

            // The server time is used for FechaGenera, and the total subtracts each withholding
            // and discount from the base.
            var pago = new PagoTransportador
            {
                Entidad = Sesion.UsuarioActual.Entidad,
                Transportador = transportador,
                FechaGenera = TimeHelper.GetServerDateTime(),
                Estado = "GENERADO",
                PeriodoInicio = periodo.FechaInicio,
                PeriodoFin = periodo.FechaFin,
                ValorBase = valorBase,
                ValorRetFuente = retFuente,
                ValorReteica = reteica,
                ValorOtrosDescuentos = valorDescuentos,
                ValorTotal = valorBase - retFuente - reteica - valorDescuentos
            };

            // Validation happens before confirmation, so the user is not asked about a payment
            // that would be rejected.
            Comando comando = pago.Verificar();
            if (comando.TipoRespuesta != TipoRespuesta.Exito)
            {
                Mensaje.Show(comando.Error, "Datos Inválidos");
                return;
            }

            if (Mensaje.Show("¿Confirma la generación del pago?", "Confirmación",
                MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
                return;

            Loading.SetCargando(this, "Generando Pago...");
            // Saving runs off the UI thread with the payment and the ticked installments as one
            // call.
            var result = await Task.Run(() =>
                BusinessService.GuardarPagoTransportadorConDescuentos(pago, seleccionados));
            Loading.RemoveCargando(this);

            // Only success closes the form; the two error results leave it open with its current
            // values so the user can correct them.
            switch (result.TipoRespuesta)
            {
                case TipoRespuesta.Exito:
                    Mensaje.Show("Pago generado correctamente.");
                    Wind.Close(pago, this);
                    break;
                case TipoRespuesta.ErrorInterno:
                    Mensaje.Show(result.Error, "Error Interno");
                    break;
                case TipoRespuesta.DatosInvalidos:
                    Mensaje.Show(result.Error, "Datos Inválidos");
                    break;
            }
        }

        /// <summary>
        /// Commas become dots and parsing uses the invariant culture, so "1500,75" gives 1500.75.
        /// Null or unparseable text leaves the out value at 0.
        /// </summary>
        private static decimal ParseDecimal(string texto)
        {
            decimal resultado;
            decimal.TryParse(texto?.Replace(',', '.').Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out resultado);
            return resultado;
        }

        private void NumericInput(object sender, TextCompositionEventArgs e)
        {
            // Tests the text as it would be with the typed characters inserted at the caret.
            // Accepts digits with at most one dot, or a dot followed by digits, so "12.5" passes
            // while "12.5.1" and any comma are rejected.
            Regex regex = new Regex(@"^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            e.Handled = !regex.IsMatch((sender as TextBox).Text.Insert((sender as TextBox).SelectionStart, e.Text));
        }
    }
}
