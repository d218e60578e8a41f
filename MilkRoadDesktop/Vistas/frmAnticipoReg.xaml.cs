/*
 * Registers, edits or displays an advance given to a supplier or a transporter, together with its
 * installment schedule. On load it fetches both beneficiary lists off the UI thread, then either
 * fills the form from AnticipoActual or starts blank. Whether AnticipoActual is null decides new
 * versus existing throughout. The installments live in ListaCuotas, which is bound to the grid. In
 * automatic mode, while the advance is new, they are rebuilt from the total and the count through
 * Anticipo.GenerarCuotasFijas; in manual mode the user adds and removes rows. ActualizarResumen
 * recomputes the balance after each change, and saving sends the advance and its installments to
 * BusinessService.GuardarAnticipoConCuotas.
 */
using AlveRen.Sql;
using MilkRoadDesktop.Servicios;
using MilkRoadModel;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using AlveRen.WPF;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Globalization;
using System.Windows.Threading;

namespace MilkRoadDesktop.Vistas {

    public partial class frmAnticipoReg : UserControl {

        public const int ModalAncho = 600;
        public const int ModalAlto = 900;

        /// <summary>
        /// Shared by all instances; ActualizarResumen uses these for the balanced, mismatched and
        /// no-total states respectively.
        /// </summary>
        private static readonly Brush BrushOk = new SolidColorBrush(Color.FromRgb(46, 125, 50));
        private static readonly Brush BrushError = new SolidColorBrush(Color.FromRgb(211, 47, 47));
        private static readonly Brush BrushGris = new SolidColorBrush(Colors.Gray);

        public Anticipo AnticipoActual { get; set; }
        public bool SoloLectura { get; set; }

        /// <summary>
        /// A null AnticipoActual means a new advance is being registered; the caller sets it before
        /// loading, and a successful save assigns it.
        /// </summary>
        private bool EsNuevo => AnticipoActual == null;
        /// <summary>
        /// Reads false while rbManual is still null, so early calls behave as automatic mode.
        /// </summary>
        private bool EsModoManual => rbManual?.IsChecked == true;

        /// <summary>
        /// Cleared and refilled, never replaced, because gridCuotas.ItemsSource holds this exact
        /// instance and observes its adds and removes.
        /// </summary>
        private ObservableCollection<AnticipoDetalle> ListaCuotas =
            new ObservableCollection<AnticipoDetalle>();

        private List<Proveedor> ListaProveedores = new List<Proveedor>();
        private List<Usuario> ListaTransportadores = new List<Usuario>();

        // ======================================================
        public frmAnticipoReg() {
            InitializeComponent();
        }

        // ======================================================
        private async void UserControl_Loaded(object sender, RoutedEventArgs e) {
            // The two queries run one after the other on the thread pool; each await resumes on
            // the UI thread, so the fields below are touched safely.
            Loading.SetCargando(this, "Cargando...", null);

            ListaProveedores = await Task.Run(() => Consultas.GetProveedores(null));
            ListaTransportadores = await Task.Run(() => Consultas.GetTransportadores());

            Loading.RemoveCargando(this);

            // Bound only after the lists are loaded.
            gridCuotas.ItemsSource = ListaCuotas;

            // Solo en edición existentes se ven estos campos
            colValorOriginal.Visibility = EsNuevo ? Visibility.Collapsed : Visibility.Visible;
            colEstado.Visibility = EsNuevo ? Visibility.Collapsed : Visibility.Visible;
            colPago.Visibility = EsNuevo ? Visibility.Collapsed : Visibility.Visible;

            // Choosing the first type can raise CbxTipo_SelectionChanged, which fills
            // cbxBeneficiario from the lists just loaded.
            cbxTipo.SelectedIndex = 0;

            if (AnticipoActual != null) {
                SetObjeto();
            } else {
                AplicarModo();
            }

            ActualizarResumen();

            // Applied after SetObjeto and AplicarModo so nothing re-enables these controls; hiding
            // btnGuardar leaves no path to save.
            if (SoloLectura) {
                cbxTipo.IsEnabled = false;
                cbxBeneficiario.IsEnabled = false;
                dtpFecha.IsEnabled = false;
                txbValorTotal.IsEnabled = false;
                txbNumeroCuotas.IsEnabled = false;
                txbDescripcion.IsEnabled = false;
                rbAutomatico.IsEnabled = false;
                rbManual.IsEnabled = false;
                gridCuotas.IsReadOnly = true;
                colValorCuota.IsReadOnly = true;
                btnAgregarCuota.Visibility = Visibility.Collapsed;
                colEliminar.Visibility = Visibility.Collapsed;
                btnGuardar.Visibility = Visibility.Collapsed;
            }
        }

        // ======================================================
        private void SetObjeto() {
            // Any Tipo other than "PROVEEDOR" selects the second entry, the transporter type.
            cbxTipo.SelectedIndex = AnticipoActual.Tipo == "PROVEEDOR" ? 0 : 1;
            dtpFecha.SelectedDate = AnticipoActual.FechaOtorgamiento;
            // Written with the invariant culture so ParseDecimal reads it back, e.g. 1500.5
            // becomes "1500.5". The TextChanged handler this raises does not rebuild installments,
            // because the advance is not new.
            txbValorTotal.Text = AnticipoActual.ValorTotal.ToString(CultureInfo.InvariantCulture);
            txbNumeroCuotas.Text = AnticipoActual.NumeroCuotas.ToString();
            txbDescripcion.Text = AnticipoActual.Descripcion;

            // Any TipoCuotas other than "FIJAS" is shown as manual.
            if (AnticipoActual.TipoCuotas == "FIJAS") {
                rbAutomatico.IsChecked = true;
            } else {
                rbManual.IsChecked = true;
            }

            AplicarModo();

            // Cargar cuotas existentes
            _ = Task.Run(async () => {
                var cuotas = await Task.Run(() => Consultas.GetCuotasDeAnticipo(AnticipoActual.Id));

                Dispatcher.Invoke(() => {
                    ListaCuotas.Clear();
                    foreach (var c in cuotas.OrderBy(x => x.NumeroCuota)) {
                        ListaCuotas.Add(c);
                    }
                    ActualizarResumen();
                });
            });
        }

        // ======================================================
        private void RbModo_Checked(object sender, RoutedEventArgs e) {
            // The Checked event can fire while InitializeComponent is still building the tree,
            // before the named panels exist.
            if (pnlNumeroCuotas == null) return;
            AplicarModo();

            // Only a new advance gets its schedule reshaped: switching to manual empties it, and
            // switching to automatic rebuilds it from the current total and count.
            if (EsNuevo) {
                if (EsModoManual) {
                    // Empezar de cero sin cuotas
                    ListaCuotas.Clear();
                } else {
                    RegenerarCuotas();
                }
            }

            ActualizarResumen();
        }

        // ======================================================
        private void AplicarModo() {
            // The installment count only matters in automatic mode. Adding, deleting and typing
            // installment values are allowed only for a new, editable advance in manual mode.
            bool manual = EsModoManual;

            // Número de cuotas solo para automático
            pnlNumeroCuotas.Visibility = manual ? Visibility.Collapsed : Visibility.Visible;

            // En manual también se agregan/eliminan filas
            bool botonAgregar = manual && EsNuevo && !SoloLectura;
            btnAgregarCuota.Visibility = botonAgregar ? Visibility.Visible : Visibility.Collapsed;
            colEliminar.Visibility = botonAgregar ? Visibility.Visible : Visibility.Collapsed;

            // Outside that case the values come from GenerarCuotasFijas or from storage, so the
            // column stays read-only.
            colValorCuota.IsReadOnly = !botonAgregar;
        }

        // ======================================================
        private void CbxTipo_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // The type comes from the Tag of the selected ComboBoxItem and falls back to
            // "PROVEEDOR" when nothing is selected. Suppliers display NombreCompleto; transporters
            // display Nombre.
            string tipo = (cbxTipo.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "PROVEEDOR";

            if (tipo == "PROVEEDOR") {
                cbxBeneficiario.DisplayMemberPath = "NombreCompleto";
                cbxBeneficiario.ItemsSource = ListaProveedores;
            } else {
                cbxBeneficiario.DisplayMemberPath = "Nombre";
                cbxBeneficiario.ItemsSource = ListaTransportadores;
            }

            if (AnticipoActual != null) {
                // Valor holds the beneficiary's Id (GetObjeto writes it there), so after the list
                // is swapped this reselects the stored beneficiary, compared as text.
                cbxBeneficiario.SelectedValue = AnticipoActual.Valor.ToString();
            }
        }

        // ======================================================
        // Recalcular cuotas cuando cambia el total o el número de cuotas
        // ======================================================
        private void TxbValorTotal_TextChanged(object sender, TextChangedEventArgs e) {
            // In manual mode a new total only changes the summary, never the rows.
            if (!EsModoManual) RegenerarCuotas();
            ActualizarResumen();
        }

        private void TxbCuotas_TextChanged(object sender, TextChangedEventArgs e) {
            // No mode check is needed here, because RegenerarCuotas itself returns in manual mode.
            RegenerarCuotas();
            ActualizarResumen();
        }

        // En modo manual NO se tocan las cuotas aunque cambie el total
        private void RegenerarCuotas() {
            if (EsModoManual) return;
            if (!EsNuevo) return;   // una vez registrado el anticipo sus cuotas no se recalculan

            decimal total = ParseDecimal(txbValorTotal?.Text);
            // A count that does not parse leaves numero at 0, which yields an empty schedule.
            int.TryParse(txbNumeroCuotas?.Text?.Trim(), out int numero);

            ListaCuotas.Clear();
            // A zero or unparsable total or count leaves the list empty; otherwise a temporary
            // Anticipo carries both values into GenerarCuotasFijas.
            if (total > 0 && numero > 0) {
                var temp = new Anticipo {
                    ValorTotal = total,
                    NumeroCuotas = numero
                };
                foreach (var c in Anticipo.GenerarCuotasFijas(temp)) {
                    ListaCuotas.Add(c);
                }
            }
        }

        // ======================================================
        private void BtnAgregarCuota_Click(object sender, RoutedEventArgs e) {
            // La cuota nueva arranca con lo que falta del total
            decimal sumaActual = ListaCuotas.Sum(c => c.Valor);
            decimal falta = ParseDecimal(txbValorTotal?.Text) - sumaActual;
            if (falta < 0) falta = 0;

            var nueva = new AnticipoDetalle {
                NumeroCuota = ListaCuotas.Count + 1,
                Valor = falta,
                ValorOriginal = null,
                Estado = "PENDIENTE"
            };
            ListaCuotas.Add(nueva);
            gridCuotas.ScrollIntoView(nueva);

            ActualizarResumen();
        }

        private void BtnEliminarCuota_Click(object sender, RoutedEventArgs e) {
            var cuota = (sender as Button)?.Tag as AnticipoDetalle;
            if (cuota == null) return;

            // Paid installments must stay in the schedule.
            if (cuota.Estado == "PAGADO") {
                Mensaje.Show("No se puede eliminar una cuota que ya fue pagada.", "Operación no permitida");
                return;
            }

            ListaCuotas.Remove(cuota);

            // Keeps the numbering consecutive: deleting number 2 of 1, 2, 3 leaves 1, 2. Refresh
            // redraws the rows so the new numbers appear.
            for (int i = 0; i < ListaCuotas.Count; i++) {
                ListaCuotas[i].NumeroCuota = i + 1;
            }

            gridCuotas.Items.Refresh();
            ActualizarResumen();
        }

        // ======================================================
        private void ValorCuota_TextChanged(object sender, TextChangedEventArgs e) {
            // Queued at Background priority so that the sum is taken after the pending edit has
            // been processed, not while the keystroke is still being handled.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)ActualizarResumen);
        }

        // ======================================================
        // Resumen para que el usuario vea que el total cuadre
        // ======================================================
        private void ActualizarResumen() {
            // Returns early while InitializeComponent is still running, when the summary labels do
            // not exist yet.
            if (lbSumaCuotas == null) return;

            decimal sumaCuotas = ListaCuotas.Sum(c => c.Valor);
            decimal total = ParseDecimal(txbValorTotal?.Text);
            // A positive difference means money is still unassigned. With a total of 1000, rows
            // summing to 900 show "Faltan $100.00" and rows summing to 1050 show "Sobran $50.00".
            decimal diferencia = total - sumaCuotas;

            lbCantCuotas.Text = ListaCuotas.Count.ToString();
            lbSumaCuotas.Text = Money(sumaCuotas);
            lbValorAnticipo.Text = Money(total);

            // States are checked in this order: no total, no rows, balanced, off balance.
            if (total <= 0) {
                iconBalance.Kind = MaterialDesignThemes.Wpf.PackIconKind.MinusCircleOutline;
                iconBalance.Foreground = BrushGris;
                lbEstadoBalance.Foreground = BrushGris;
                lbEstadoBalance.Text = "Ingrese el valor total";
                lbDiferencia.Foreground = BrushGris;
                lbDiferencia.Text = "";
                return;
            }

            if (ListaCuotas.Count == 0) {
                iconBalance.Kind = MaterialDesignThemes.Wpf.PackIconKind.AlertCircleOutline;
                iconBalance.Foreground = BrushError;
                lbEstadoBalance.Foreground = BrushError;
                lbEstadoBalance.Text = "Sin cuotas";
                lbDiferencia.Foreground = BrushError;
                lbDiferencia.Text = "Faltan " + Money(diferencia);
                return;
            }

            // The one-cent tolerance is the same one btnGuardar_Click enforces.
            if (Math.Abs(diferencia) < 0.01m) {
                iconBalance.Kind = MaterialDesignThemes.Wpf.PackIconKind.CheckCircle;
                iconBalance.Foreground = BrushOk;
                lbEstadoBalance.Foreground = BrushOk;
                lbEstadoBalance.Text = "Cuotas cuadradas";
                lbDiferencia.Foreground = BrushOk;
                lbDiferencia.Text = Money(0m);
            } else {
                iconBalance.Kind = MaterialDesignThemes.Wpf.PackIconKind.AlertCircle;
                iconBalance.Foreground = BrushError;
                lbEstadoBalance.Foreground = BrushError;
                lbEstadoBalance.Text = diferencia > 0 ? "Faltan por asignar" : "Excede el total";
                lbDiferencia.Foreground = BrushError;
                lbDiferencia.Text = (diferencia > 0 ? "Faltan " : "Sobran ") + Money(Math.Abs(diferencia));
            }
        }

        // ======================================================
        public Anticipo GetObjeto() {
            // An existing advance is modified in place, so its fields change even if the save
            // later fails.
            Anticipo anticipo = AnticipoActual ?? new Anticipo();

            string tipo = (cbxTipo.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "PROVEEDOR";
            anticipo.Tipo = tipo;

            // El ComboBox de beneficiarios lista Proveedor o Usuario según el tipo
            try {
                if (tipo == "PROVEEDOR") {
                    anticipo.Valor = Convert.ToInt32(((Proveedor)cbxBeneficiario.SelectedItem).Id);
                } else {
                    anticipo.Valor = Convert.ToInt32(((Usuario)cbxBeneficiario.SelectedItem).Id);
                }
            } catch {
                anticipo.Valor = 0;
            }

            // With no date picked, MinValue is what gets validated.
            anticipo.FechaOtorgamiento = dtpFecha.SelectedDate ?? DateTime.MinValue;
            anticipo.ValorTotal = ParseDecimal(txbValorTotal.Text);

            // In manual mode the count is the number of rows; in automatic mode it is the typed
            // number, or 0 if the text does not parse.
            if (EsModoManual) {
                anticipo.TipoCuotas = "VARIABLES";
                anticipo.NumeroCuotas = ListaCuotas.Count;
            } else {
                anticipo.TipoCuotas = "FIJAS";
                int.TryParse(txbNumeroCuotas.Text.Trim(), out int n);
                anticipo.NumeroCuotas = n;
            }

            anticipo.Descripcion = txbDescripcion.Text;

            anticipo.Entidad = Sesion.UsuarioActual.Entidad;
            // An existing state is kept; only a new advance defaults to "ACTIVO".
            anticipo.Estado = anticipo.Estado ?? "ACTIVO";
            // The registration time and user are overwritten on every call, edits included.
            anticipo.FechaRegistro = TimeHelper.GetServerDateTime();
            anticipo.UsuarioRegistro = Sesion.UsuarioActual;

            return anticipo;
        }

        // ======================================================
        private void btnCancelar_Click(object sender, RoutedEventArgs e) {
            // Closes with a null result; only a successful save closes with the advance.
            Wind.Close(null, this);
        }

        // ======================================================
        private async void btnGuardar_Click(object sender, RoutedEventArgs e) {
            // Las cuotas sin valor original toman como original su valor actual
            foreach (var cuota in ListaCuotas.Where(c => c.ValorOriginal == null || c.ValorOriginal == 0)) {
                cuota.ValorOriginal = cuota.Valor;
            }

            Anticipo anticipo = GetObjeto();

            // Validaciones del modelo.
            Comando respuestaVal = anticipo.Verificar();
            if (respuestaVal.TipoRespuesta != TipoRespuesta.Exito) {
                Mensaje.Show(respuestaVal.Error, "Datos Inválidos");
                return;
            }

            // These schedule checks come after the model's own validation.
            if (ListaCuotas.Count == 0) {
                Mensaje.Show("Debe definir al menos una cuota.", "Datos Inválidos");
                return;
            }

            if (ListaCuotas.Any(c => c.Valor <= 0)) {
                Mensaje.Show("Todas las cuotas deben tener un valor mayor a 0.", "Datos Inválidos");
                return;
            }

            decimal sumaCuotas = ListaCuotas.Sum(c => c.Valor);
            // Uses the same one-cent tolerance as the on-screen summary.
            if (Math.Abs(anticipo.ValorTotal - sumaCuotas) >= 0.01m) {
                Mensaje.Show(
                    "La suma de las cuotas (" + Money(sumaCuotas) + ") no coincide " +
                    "con el valor total del anticipo (" + Money(anticipo.ValorTotal) + ").\n\n" +
                    "Diferencia: " + Money(anticipo.ValorTotal - sumaCuotas),
                    "Cuotas no cuadradas");
                return;
            }

            Loading.SetCargando(this, "Guardando...", null);

            // A copy of the list is handed to the background task, so later grid edits do not
            // reach it.
            Comando respuesta = await Task.Run(() =>
                BusinessService.GuardarAnticipoConCuotas(anticipo, ListaCuotas.ToList())
            );

            Loading.RemoveCargando(this);

            switch (respuesta.TipoRespuesta) {
                case TipoRespuesta.Exito:
                    // Solo un anticipo guardado deja de ser nuevo; con un error el formulario sigue
                    // registrando uno nuevo.
                    AnticipoActual = anticipo;
                    Mensaje.Show("Anticipo registrado correctamente.");
                    Wind.Close(AnticipoActual, this);
                    break;
                case TipoRespuesta.ErrorInterno:
                    Mensaje.Show(respuesta.Error, "Error Interno");
                    break;
                case TipoRespuesta.DatosInvalidos:
                    Mensaje.Show(respuesta.Error, "Datos Inválidos");
                    break;
            }
        }

        // ======================================================
        private static decimal ParseDecimal(string texto) {
            // Commas become dots so that "1500,50" reads as 1500.50. Text with both separators,
            // such as "1,500.50", becomes "1.500.50", fails to parse and gives 0, as does null or
            // empty text.
            decimal.TryParse(texto?.Replace(',', '.').Trim(),
                NumberStyles.Any, CultureInfo.InvariantCulture, out decimal v);
            return v;
        }

        private static string Money(decimal valor) {
            // A literal dollar sign followed by grouped digits and two decimals, using the current
            // culture's separators; e.g. 1234.5 shows as $1,234.50 where the culture uses comma
            // groups and a dot.
            return valor.ToString("$#,##0.00");
        }

        // ======================================================
        // SOLO NÚMEROS (decimales)
        // ======================================================
        private void NumericInput(object sender, System.Windows.Input.TextCompositionEventArgs e) {
            // Tests the text as it would be with the typed characters inserted at the caret:
            // "12.5", ".5" and "12." pass, while a second dot or any letter is rejected.
            var regex = new System.Text.RegularExpressions.Regex(@"^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            e.Handled = !regex.IsMatch((sender as TextBox).Text.Insert((sender as TextBox).SelectionStart, e.Text));
        }

        // ======================================================
        // SOLO NÚMEROS ENTEROS (cuotas)
        // ======================================================
        private void NumericInputEntero(object sender, System.Windows.Input.TextCompositionEventArgs e) {
            var regex = new System.Text.RegularExpressions.Regex(@"^[0-9]+$");
            // Only the typed characters are tested, so every keystroke must consist of digits
            // alone.
            e.Handled = !regex.IsMatch(e.Text);
        }
    }
}
