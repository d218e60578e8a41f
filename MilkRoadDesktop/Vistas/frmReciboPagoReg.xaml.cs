/*
 * Displays a supplier's payment receipt and moves it through its states. On load, CargarRecibo
 * fills the labels from ReciboPagoActual and picks a layout by Estado. A "PENDIENTE" receipt lets
 * the user change the price per litre and choose pending advance instalments, whose selected
 * amounts ActualizarDescuentos subtracts into ValorTotal. Any other state shows the stored
 * discounts and allows printing, and a "GENERADO" receipt can also be marked paid. Saving, marking
 * paid and repricing each replace ReciboPagoActual with a reloaded or rebuilt receipt and then
 * call CargarRecibo again, so the screen always redraws from that single object.
 */
using AlveRen.WPF;
using AlveRen.Sql;
using MilkRoadModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MilkRoadDesktop.Vistas
{
    /// <summary>
    /// Lógica de interacción para frmReciboPagoReg.xaml
    /// </summary>
    public partial class frmReciboPagoReg : UserControl
    {
        /// <summary>
        /// Must be assigned before Loaded fires, because CargarRecibo reads it and its Proveedor
        /// without a null check.
        /// </summary>
        public ReciboPago ReciboPagoActual { get; set; }
        /// <summary>
        /// Starts empty, so ActualizarDescuentos sums to zero when no instalments were loaded; its
        /// selected entries are what btnGuardar_Click sends with the receipt.
        /// </summary>
        private List<AnticipoDetalle> AnticiposPendientes = new();
        /// <summary>
        /// Size for hosting this control in a modal window; nothing in this class reads these two
        /// constants.
        /// </summary>
        public const int ModalAncho = 600;
        public const int ModalAlto = 800;
        /// <summary>
        /// Every action button stays hidden until CargarRecibo knows the receipt's state.
        /// </summary>
        public frmReciboPagoReg()
        {
            InitializeComponent();
            btnGuardar.Visibility = Visibility.Collapsed;
            btnImprimir.Visibility = Visibility.Collapsed;
            btnMarcarPagado.Visibility = Visibility.Collapsed;
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            await CargarRecibo();
        }

        /// <summary>
        /// Collapses every state-dependent control first, so that a reload after a state change
        /// leaves no button or list from the previous state visible; it always returns true.
        /// </summary>
        private async Task<bool> CargarRecibo()
        {
            Loading.SetCargando(this, "Cargando Recibo...");
            lstRecolecciones.ItemsSource = frmReciboPagoFormat.GetDiasRecoleccionCompletos(ReciboPagoActual);
            lbIdentificacion.Text = ReciboPagoActual.Proveedor.IdentificacionCompleta;
            lbNombreProveedor.Text = ReciboPagoActual.Proveedor.NombreCompleto;
            // Only the start date supplies the month name, so a period from the 25th of one month
            // to the 5th of the next shows the first month; the name follows the current culture
            // and is upper-cased.
            lbPeriodo.Text = ReciboPagoActual.PeriodoInicio.ToString("dd") + " - " + ReciboPagoActual.PeriodoFin.ToString("dd")
                + " de " + ReciboPagoActual.PeriodoInicio.ToString("MMMM").ToUpper();
            lbEstado.Text = ReciboPagoActual.Estado;

            pnlNuevoPrecio.Visibility = Visibility.Collapsed;
            lstAnticipos.Visibility = Visibility.Collapsed;
            lstDescuentosAplicados.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Collapsed;
            btnImprimir.Visibility = Visibility.Collapsed;
            btnMarcarPagado.Visibility = Visibility.Collapsed;
            if (ReciboPagoActual.Estado == "PENDIENTE")
            {
                lbTituloDescuentos.Text = "Descuentos a aplicar";
                pnlNuevoPrecio.Visibility = Visibility.Visible;
                lstAnticipos.Visibility = Visibility.Visible;
                btnGuardar.Visibility = Visibility.Visible;
                txbPrecioLitro.Text = ReciboPagoActual.ValorLitro.ToString();
                // A receipt that is not yet generated has no document name to show.
                lbDoc.Text = "";
                if (ReciboPagoActual.Proveedor?.Id != null)
                {
                    // Runs the query on a worker thread so the window stays responsive while
                    // instalments load.
                    AnticiposPendientes = await Task.Run(() => Servicios.Consultas.GetCuotasPendientes("PROVEEDOR", ReciboPagoActual.Proveedor.Id));
                    // Grouping by advance id preselects only the lowest-numbered pending
                    // instalment of each advance: with instalments 2 and 3 pending, number 2 is
                    // checked with ValorAplicado set to its full Valor, and 3 stays unchecked.
                    var Anticipos = (from ant in AnticiposPendientes group ant by ant.Anticipo.Id);
                    foreach (var anticipo in Anticipos)
                    {
                        AnticipoDetalle ant = anticipo.OrderBy(d => d.NumeroCuota).FirstOrDefault();
                        if (ant != null)
                        {
                            ant.Seleccionado = true;
                            ant.ValorAplicado = ant.Valor;
                        }
                    }
                    // Bound after preselection, so the list opens with those instalments already
                    // checked.
                    lstAnticipos.ItemsSource = AnticiposPendientes;
                }
                // Also runs when no supplier id is present, which leaves other discounts at zero
                // and the total as litres minus FNG minus retention.
                ActualizarDescuentos();
            }
            else
            {
                // Saved receipts show their stored ReciboDescuentos and stored totals; nothing is
                // recomputed here.
                lbTituloDescuentos.Text = "Descuentos Aplicados";
                lstDescuentosAplicados.Visibility = Visibility.Visible;
                lstDescuentosAplicados.ItemsSource = ReciboPagoActual.ReciboDescuentos;
                btnImprimir.Visibility = Visibility.Visible;
                MostrarTotales();
                lbDoc.Text = ReciboPagoActual.NombreRecibo;
                // Only a generated receipt can be marked paid; a receipt already "PAGADO" offers
                // printing alone.
                if (ReciboPagoActual.Estado == "GENERADO")
                {
                    btnMarcarPagado.Visibility = Visibility.Visible;
                }
            }
            Loading.RemoveCargando(this);
            return true;
        }
        /// <summary>
        /// The discount summary and the totals block show the same sum: FNG 2,000, retention 5,000
        /// and other discounts 10,000 give 17,000 in both labels, formatted as currency in the
        /// current culture.
        /// </summary>
        private void MostrarTotales()
        {
            lbRetencion.Text = ReciboPagoActual.ValorRetencion.ToString("C2");
            lbRetencionFNG.Text = ReciboPagoActual.ValorFNG.ToString("C2");
            lbOtrosDescuentos.Text = ReciboPagoActual.ValorOtrosDescuentos.ToString("C2");
            var DescuentosTotal = ReciboPagoActual.ValorFNG + ReciboPagoActual.ValorRetencion + ReciboPagoActual.ValorOtrosDescuentos;
            lbTotalDescuentos.Text = DescuentosTotal.ToString("C2");

            lbCantLitros.Text = ReciboPagoActual.CantidadLitros.ToString("#,##0.00");
            lbSubtotal.Text = ReciboPagoActual.ValorLitrosTotal.ToString("C2");
            lbDescuentos.Text = DescuentosTotal.ToString("C2");
            lbTotalPagar.Text = ReciboPagoActual.ValorTotal.ToString("C2");
        }
        /// <summary>
        /// Called again on every check or text change, so the totals follow each edit. Example:
        /// litres 500,000, FNG 3,000, retention 7,000 and selected instalments of 40,000 and 60,000
        /// give other discounts 100,000 and a total of 390,000; the total can go negative, which
        /// btnGuardar_Click refuses.
        /// </summary>
        private void ActualizarDescuentos()
        {
            var descuentos = AnticiposPendientes.Where(a => a.Seleccionado).Sum(a => a.ValorAplicado);
            ReciboPagoActual.ValorOtrosDescuentos = descuentos;
            ReciboPagoActual.ValorTotal = ReciboPagoActual.ValorLitrosTotal - ReciboPagoActual.ValorFNG - ReciboPagoActual.ValorRetencion - descuentos;
            MostrarTotales();
        }
        private async void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // Each check below shows its own warning and clears Continuar, which skips every later
            // prompt.
            bool Continuar = true;
            if (ReciboPagoActual.ValorTotal < 0)
            {
                Mensaje.Show("El total a pagar del recibo no puede ser menor a $0.00 pesos.", "Datos Invalidos", MessageBoxButton.OK, MessageBoxImage.Warning);
                Continuar = false;
            }
            else if (ReciboPagoActual.ValorTotal == 0 && ReciboPagoActual.ValorLitrosTotal <= 0)
            {
                Mensaje.Show("El total a pagar del recibo no puede ser igual $0.00 pesos cuando no hay produccion de leche.",
                    "Datos Invalidos", MessageBoxButton.OK, MessageBoxImage.Warning);
                Continuar = false;
            }
            if (Continuar && string.IsNullOrWhiteSpace(ReciboPagoActual.Proveedor.Identificacion))
            {
                Mensaje.Show("El proveedor no tiene un documento registrado, debe registrar el documento para poder generar el recibo.",
                    "Datos Invalidos", MessageBoxButton.OK, MessageBoxImage.Warning);
                Continuar = false;
            }
            if (Continuar)
            {
                // The period length is inclusive: from the 1st to the 15th gives 14 days of
                // difference plus 1, so 13 collection rows means days are missing and the user
                // must confirm.
                bool FaltanDias = ReciboPagoActual.ReciboRecolecciones.Count < (ReciboPagoActual.PeriodoFin.Date - ReciboPagoActual.PeriodoInicio.Date).TotalDays + 1;
                if (FaltanDias && (Mensaje.Show("En el periodo Actual hay dias sin recolección, despues no podra generar otro recibo en este mismo periodo.\r\n\r\n¿Desea generar el recibo sin estos dias?",
                "Faltan dias en el Periodo", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes))
                {
                    Continuar = false;
                }
            }
            if (Continuar && Mensaje.Show("¿Esta seguro que desea generar el recibo actual?",
                "Confirmacion", MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
            {
                Continuar = false;
            }
            if (Continuar)
            {
                // The entity comes from the signed-in user and the generation time from the server
                // clock, not the local one.
                ReciboPagoActual.Entidad = Sesion.UsuarioActual.Entidad;
                ReciboPagoActual.Estado = "GENERADO";
                ReciboPagoActual.FechaGenera = TimeHelper.GetServerDateTime();
                // Takes a list of the checked instalments at this moment, to be saved together
                // with the receipt.
                var seleccionados = AnticiposPendientes.Where(a => a.Seleccionado).ToList();
                Loading.SetCargando(this, "Guardando Recibo...");
                Comando cmd = await Task.Run(() => BusinessService.GuardarReciboPagoConDescuentos(ReciboPagoActual, seleccionados));
                Loading.RemoveCargando(this);
                switch (cmd.TipoRespuesta)
                {
                    case TipoRespuesta.Exito:
                        Mensaje.Show("Datos Guardados.");
                        Loading.SetCargando(this, "Cargando...");
                        // Reloads the saved receipt by supplier and period so the screen shows
                        // server-side values such as NombreRecibo; if nothing comes back, the
                        // local object stays in use.
                        var ListaRecibo = await Task.Run(() => Servicios.Consultas.GetRecibosProveedorPeriodo(ReciboPagoActual.Proveedor.Id, ReciboPagoActual.PeriodoInicio, ReciboPagoActual.PeriodoFin));
                        if (ListaRecibo.Count > 0)
                        {
                            ReciboPagoActual = ListaRecibo[0];
                        }
                        Loading.RemoveCargando(this);
                        await CargarRecibo();
                        // A successful save opens the print dialog right away.
                        Imprimir();
                        break;
                    case TipoRespuesta.ErrorInterno:
                        Mensaje.Show(cmd.Error, "Error Interno");
                        break;
                    case TipoRespuesta.DatosInvalidos:
                        Mensaje.Show(cmd.Error, "Datos Inválidos");
                        break;
                }
            }
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Closes the hosting window, passing null and this control.
            AlveRen.WPF.Wind.Close(null, this);
        }

        private async void BtnMarcarPagado_Click(object sender, RoutedEventArgs e)
        {
            // The button is shown only for "GENERADO", so this moves a generated receipt to paid.
            ReciboPagoActual.Estado = "PAGADO";
            Loading.SetCargando(this, "Guardando...");
            Comando cmd = await Task.Run(() => BusinessService.Guardar(ReciboPagoActual));
            Loading.RemoveCargando(this);
            switch (cmd.TipoRespuesta)
            {
                case TipoRespuesta.Exito:
                    Mensaje.Show("Datos Guardados.");
                    Loading.SetCargando(this, "Cargando...");
                    // After marking it paid, the receipt is fetched again by its CodigoRecibo
                    // rather than by period.
                    var ListaRecibo = await Task.Run(() => Servicios.Consultas.GetReciboPorCodigo(ReciboPagoActual.CodigoRecibo));
                    if (ListaRecibo.Count > 0)
                    {
                        ReciboPagoActual = ListaRecibo[0];
                    }
                    Loading.RemoveCargando(this);
                    await CargarRecibo();
                    break;
                case TipoRespuesta.ErrorInterno:
                    Mensaje.Show(cmd.Error, "Error Interno");
                    break;
                case TipoRespuesta.DatosInvalidos:
                    Mensaje.Show(cmd.Error, "Datos Inválidos");
                    break;
            }
        }

        private void BtnImprimir_Click(object sender, RoutedEventArgs e)
        {
            Imprimir();
        }
        private void Imprimir()
        {
            // Hands the current receipt to ctrlPrintDialog in a fixed-size, non-maximized window
            // owned by this control.
            Wind.Show(new ctrlPrintDialog() { ReciboPagoActual = ReciboPagoActual }, "Seleccione una opcion", this, 190, 450, maximizado: false);
        }
        private async void BtnCambiarPrecio_Click(object sender, RoutedEventArgs e)
        {
            decimal valor;
            try
            {
                // Commas become dots before conversion, so "1,5" and "1.5" are read from the same
                // text.
                valor = Convert.ToDecimal(txbPrecioLitro.Text.Replace(',', '.').Trim());
                // Zero or negative prices are refused, and the box goes back to the receipt's
                // current price.
                if (valor <= 0)
                {
                    Mensaje.Show("El Precio del litro debe ser mayor a 0", "Datos Inválidos");
                    txbPrecioLitro.Text = ReciboPagoActual.ValorLitro.ToString();
                    return;
                }
            }
            catch
            {
                // Any conversion failure, such as empty text, letters or overflow, lands here and
                // also restores the current price.
                Mensaje.Show("El Precio del litro debe ser un numero", "Datos Inválidos");
                txbPrecioLitro.Text = ReciboPagoActual.ValorLitro.ToString();
                return;
            }
            if (Mensaje.Show("¿Desea cambiar el precio del litro para el recibo actual?",
                "Confirmacion", MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
            {
                return;
            }
            ReciboPagoActual.ValorLitro = valor;
            Loading.SetCargando(this, "Cambiando Precio...");
            // Repricing rebuilds the whole receipt for the same supplier and period; CargarRecibo
            // then queries the instalments again, so earlier checks go back to the default
            // preselection.
            ReciboPagoActual = await Task.Run(() => ReciboPago.GetReciboPagoTemporal(ReciboPagoActual.Proveedor,
                    new Periodo { FechaInicio = ReciboPagoActual.PeriodoInicio, FechaFin = ReciboPagoActual.PeriodoFin },
                    ReciboPagoActual.ValorLitro));
            Loading.RemoveCargando(this);
            await CargarRecibo();
        }

        /// <summary>
        /// Recomputes the totals whenever an instalment checkbox changes.
        /// </summary>
        private void Check_Checked(object sender, RoutedEventArgs e)
        {
            ActualizarDescuentos();
        }
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Recomputes the totals after any edit to an instalment's applied amount.
            ActualizarDescuentos();
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Tests the text as it would be after the keystroke: "12.5", ".5", "12." and "" pass,
            // while "1.2.3", commas or letters are blocked.
            Regex regex = new("^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            e.Handled = !regex.IsMatch((sender as TextBox).Text.Insert((sender as TextBox).SelectionStart, e.Text));
        }
        /// <summary>
        /// Saves an element as a PNG at 96 DPI and its current laid-out size, creating the folder
        /// if needed; any error is shown in a message box instead of being thrown.
        /// </summary>
        public static void SnapShotPng(FrameworkElement source, string path, double zoom = 1)
        {
            try
            {
                string directorio = System.IO.Path.GetDirectoryName(path);
                if (directorio != null && !System.IO.Directory.Exists(directorio))
                {
                    System.IO.Directory.CreateDirectory(directorio);
                }

                // Width and height are truncated to whole pixels from the element's actual size,
                // so the element must already be laid out.
                System.Windows.Media.Imaging.RenderTargetBitmap snapFacture = new((int)source.ActualWidth, (int)source.ActualHeight, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
                // Drawing through a VisualBrush into a DrawingVisual places the content at the
                // origin, whatever the element's offset inside its parent.
                System.Windows.Media.VisualBrush sourceBrush = new(source);

                System.Windows.Media.DrawingVisual drawingVisual = new();
                System.Windows.Media.DrawingContext drawingContext = drawingVisual.RenderOpen();

                using (drawingContext)
                {
                    drawingContext.DrawRectangle(sourceBrush, null, new(new Point(0.0, 0.0), new Point(source.ActualWidth, source.ActualHeight)));
                }

                snapFacture.Render(drawingVisual);

                System.Windows.Media.Imaging.PngBitmapEncoder pngImage = new();
                pngImage.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(snapFacture));
                using System.IO.FileStream fileStream = new(path, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                pngImage.Save(fileStream);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }
    }
}
