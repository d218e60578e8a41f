/*
 * Edits or creates a transportador user and chooses the routes it serves by default. On load it
 * fetches the entity's routes off the UI thread, keeps only free routes and those tied to the user
 * being edited, and fills the fields from TransportadorActual. Saving validates name, document and
 * tariff and saves the user through BusinessService, then reloads it by document when it came back
 * without an Id. It then saves each route whose assignment must point to the user or be cleared,
 * and closes the window with the user as result.
 */
using AlveRen.Extensions;
using AlveRen.WPF;
using MilkRoadDesktop.Servicios;
using MilkRoadModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;

namespace MilkRoadDesktop.Vistas
{
    public partial class frmTransportadorReg : UserControl
    {
        /// <summary>
        /// Read in the Loaded handler, so it must be set before the control loads; null means a new
        /// transportador is created.
        /// </summary>
        public Usuario TransportadorActual { get; set; }

        public const int ModalAncho = 500;
        public const int ModalAlto = 600;

        /// <summary>
        /// Routes shown in lstRutas; each route's Seleccionado flag is what the save step reads to
        /// assign or release it.
        /// </summary>
        private List<Ruta> TodasRutas = new List<Ruta>();

        public frmTransportadorReg()
        {
            InitializeComponent();
        }

        private async void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Loading.SetCargando(this, "Cargando...", null);
            // Routes are queried on a worker thread so the window keeps responding while loading.
            List<Ruta> rutas = await Task.Run(() => Consultas.GetRutas());
            Loading.RemoveCargando(this);

            //Mostrar solo rutas sin transportador o que pertenezcan al que se edita
            string idActual = TransportadorActual?.Id;
            // For a new transportador idActual is null, so only routes with no default carrier
            // remain.
            TodasRutas = rutas.Where(r => r.TransportadorPorDefecto == null || r.TransportadorPorDefecto.Id == idActual).ToList();

            if (TransportadorActual != null)
                SetObjeto();
            else
                cbxModalidad.SelectedIndex = 0; //Ninguna

            // Bound after SetObjeto has marked Seleccionado, so the list opens with the assigned
            // routes ticked.
            lstRutas.ItemsSource = TodasRutas;
        }

        private void SetObjeto()
        {
            txbNombre.Text = TransportadorActual.Nombre;
            txbDocumento.Text = TransportadorActual.Login;
            chkActivo.IsChecked = TransportadorActual.Activo;

            // Index 0 is the no-mode item, 1 is LITROS and 2 is JORNADAS; any other stored
            // ModalidadPago stays at 0.
            cbxModalidad.SelectedIndex = 0;
            if (TransportadorActual.ModalidadPago == "LITROS")
            {
                cbxModalidad.SelectedIndex = 1;
                // A zero tariff shows an empty box instead of 0.
                txbTarifa.Text = TransportadorActual.TarifaLitro > 0 ? TransportadorActual.TarifaLitro.ToString() : "";
            }
            else if (TransportadorActual.ModalidadPago == "JORNADAS")
            {
                cbxModalidad.SelectedIndex = 2;
                txbTarifa.Text = TransportadorActual.TarifaJornada > 0 ? TransportadorActual.TarifaJornada.ToString() : "";
            }

            // Ticks exactly the routes already assigned to this transportador.
            foreach (Ruta ruta in TodasRutas)
                ruta.Seleccionado = ruta.TransportadorPorDefecto?.Id == TransportadorActual.Id;
        }

        private void CbxModalidad_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips calls made while pnlTarifa is still unassigned, such as one raised during
            // component initialization.
            if (pnlTarifa == null) return;

            string tag = (cbxModalidad.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
            // An empty Tag, the no-mode item, disables the tariff box; the label changes only for
            // the two known tags.
            pnlTarifa.IsEnabled = tag != "";
            if (tag == "LITROS") lbTarifa.Text = "Tarifa por litro ($)";
            else if (tag == "JORNADAS") lbTarifa.Text = "Tarifa por jornada ($)";
        }

        private void btnCancelar_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Closes with a null result, unlike a successful save, which passes the transportador.
            Wind.Close(null, this);
        }

        private async void btnGuardar_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string nombre = txbNombre.Text.ToTextDatabase().Capitalize();
            string documento = txbDocumento.Text.Trim();

            if (string.IsNullOrWhiteSpace(nombre)) { Mensaje.Show("El nombre es obligatorio.", "Datos Inválidos"); return; }
            if (string.IsNullOrWhiteSpace(documento)) { Mensaje.Show("El documento / cédula es obligatorio.", "Datos Inválidos"); return; }

            //Determinar modalidad y tarifa
            string modalidad = (cbxModalidad.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
            decimal tarifaLitro = 0, tarifaJornada = 0;
            if (modalidad == "LITROS")
            {
                // Comma becomes dot before parsing with the invariant culture, so 1,5 and 1.5 both
                // give 1.5, while 1.234,5 becomes 1.234.5 and is rejected.
                if (!decimal.TryParse(txbTarifa.Text.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal v)) { Mensaje.Show("Ingrese una tarifa válida.", "Datos Inválidos"); return; }
                tarifaLitro = v;
            }
            else if (modalidad == "JORNADAS")
            {
                if (!decimal.TryParse(txbTarifa.Text.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal v)) { Mensaje.Show("Ingrese una tarifa válida.", "Datos Inválidos"); return; }
                tarifaJornada = v;
            }

            // Editing writes onto the TransportadorActual object itself, so its fields change even
            // if the save then fails.
            Usuario transportador = TransportadorActual ?? new Usuario();
            transportador.Entidad = Sesion.UsuarioActual.Entidad;
            transportador.Nombre = nombre;
            transportador.Login = documento;
            transportador.Rol = "TRANSPORTADOR";
            // An indeterminate checkbox counts as active.
            transportador.Activo = chkActivo.IsChecked ?? true;
            // With no mode, null is stored and both tariffs are 0; otherwise only the chosen
            // mode's tariff keeps its value and the other becomes 0.
            transportador.ModalidadPago = string.IsNullOrEmpty(modalidad) ? null : modalidad;
            transportador.TarifaLitro = tarifaLitro;
            transportador.TarifaJornada = tarifaJornada;
            // A blank password box leaves any stored hash unchanged.
            if (!string.IsNullOrWhiteSpace(pwbContrasena.Password))
                transportador.Contraseña = Usuario.CifrarContraseña(pwbContrasena.Password);

            Loading.SetCargando(this, "Guardando...", null);
            var res = await Task.Run(() => BusinessService.Guardar(transportador));

            // If the saved object still has no Id, the record is read back by document and the
            // first match replaces it, so the routes below point to a record with an Id; with no
            // match the object without an Id is kept.
            if (res.TipoRespuesta == AlveRen.Sql.TipoRespuesta.Exito && string.IsNullOrWhiteSpace(transportador.Id))
            {
                var users = await Task.Run(() => Consultas.GetTransportadorPorDocumento(documento));
                if (users.Count > 0) transportador = users[0];
            }

            if (res.TipoRespuesta == AlveRen.Sql.TipoRespuesta.Exito)
            {
                //Asignar las rutas que ahora están seleccionadas
                foreach (Ruta ruta in TodasRutas.Where(r => r.Seleccionado))
                {
                    // Every ticked route is saved, including ones already assigned to this
                    // transportador.
                    ruta.TransportadorPorDefecto = transportador;
                    await Task.Run(() => BusinessService.Guardar(ruta));
                }
                //Desasignar rutas deseleccionadas que apuntaban a este transportador
                foreach (Ruta ruta in TodasRutas.Where(r => !r.Seleccionado && r.TransportadorPorDefecto?.Id == transportador.Id))
                {
                    // Routes that pointed to this transportador but are now unticked lose their
                    // default carrier.
                    ruta.TransportadorPorDefecto = null;
                    await Task.Run(() => BusinessService.Guardar(ruta));
                }
            }

            // The message below depends only on the user save; the results of the route saves are
            // not read.
            Loading.RemoveCargando(this);

            // Any other TipoRespuesta value shows nothing and leaves the form open.
            switch (res.TipoRespuesta)
            {
                case AlveRen.Sql.TipoRespuesta.Exito:
                    Mensaje.Show("Transportador guardado correctamente.");
                    // Returns the saved transportador, reloaded when it was new, as the window
                    // result.
                    Wind.Close(transportador, this);
                    break;
                case AlveRen.Sql.TipoRespuesta.ErrorInterno:
                    Mensaje.Show(res.Error, "Error Interno");
                    break;
                case AlveRen.Sql.TipoRespuesta.DatosInvalidos:
                    Mensaje.Show(res.Error, "Datos Inválidos");
                    break;
            }
        }

        private void NumericInput(object sender, TextCompositionEventArgs e)
        {
            // Accepts a leading dot followed by digits, or digits with at most one dot; commas and
            // signs are refused.
            Regex regex = new Regex("^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            // Tests the text as it would read with the typed characters inserted at the caret,
            // e.g. typing a dot at the end of 12 gives 12. and is allowed, while at the end of 1.2
            // it gives 1.2. and is blocked.
            e.Handled = !regex.IsMatch((sender as TextBox).Text.Insert((sender as TextBox).SelectionStart, e.Text));
        }
    }
}
