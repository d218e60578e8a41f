/*
 * Creates or edits a supplier record (Proveedor) inside a modal window. On load it fills the
 * document-type and route lists, fetching the routes on a background task. It then either starts a
 * new Proveedor or copies an existing one into the fields through SetObjeto. Saving reads the
 * fields back into the same ProveedorActual with GetObjeto, checks coordinate ranges, passes the
 * object to BusinessService.Guardar off the UI thread, and closes the window with the object only
 * on success. Creating a route opens a nested form and, if it returns a value, reloads the route
 * list while keeping the current choice.
 */
using AlveRen.Extensions;
using AlveRen.Sql;
using AlveRen.WPF;
using MilkRoadDesktop.Servicios;
using MilkRoadModel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace MilkRoadDesktop.Vistas
{
    /// <summary>
    /// Lógica de interacción para frmProveedorReg.xaml
    /// </summary>
    public partial class frmProveedorReg : UserControl
    {
        public const int ModalAncho = 600;
        public const int ModalAlto = 500;
        /// <summary>
        /// If ProveedorActual is set before the control loads, the form runs in edit mode; if it is
        /// left null, a new supplier is created. GetObjeto fills in and returns this same instance.
        /// </summary>
        public Proveedor ProveedorActual { get; set; }
        /// <summary>
        /// Used only to preselect a route when a new supplier is being created; it is ignored in
        /// edit mode.
        /// </summary>
        public Ruta RutaActual { get; set; }

        public frmProveedorReg()
        {
            InitializeComponent();
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Loading.SetCargando(this, "Cargando...");

            List<TipoDocumento> tiposDocumento = TipoDocumento.GetTiposDocumento();

            // The route query runs on a worker thread so the UI stays responsive. The await
            // resumes on the UI thread, which is why the lists can be assigned directly
            // afterwards.
            List<Ruta> rutas = await Task.Run(() =>
            {
                return Consultas.GetRutas();
            });

            Loading.RemoveCargando(this);

            cbxTipoDocumento.ItemsSource = tiposDocumento;
            cbxRuta.ItemsSource = rutas;

            if (ProveedorActual == null)
            {
                ProveedorActual = new Proveedor();

                if(RutaActual != null)
                {
                    cbxRuta.SelectedValue = RutaActual.Id;
                }
            }
            else
            {
                // Disabling the combo in edit mode means GetObjeto keeps writing back the route
                // that SetObjeto selected.
                cbxRuta.IsEnabled = false;
                SetObjeto(ProveedorActual);
            }
        }

        /// <summary>
        /// Because this is async void, callers such as BtnCrearRuta_Click get control back before
        /// the list has been reloaded.
        /// </summary>
        public async void CargarRutas()
        {
            Loading.SetCargando(this, "Cargando...");

            List<Ruta> rutas = await Task.Run(() =>
            {
                return Consultas.GetRutas();
            });

            Loading.RemoveCargando(this);
            // The new list holds new objects, so the chosen route is selected again by its Id.
            object rutaElegida = cbxRuta.SelectedValue;
            cbxRuta.ItemsSource = rutas;
            cbxRuta.SelectedValue = rutaElegida;
        }

        public Proveedor GetObjeto()
        {
            // Combo values overwrite the object only when something is selected; otherwise the
            // existing Ruta and TipoIdentificacion stay unchanged.
            if(cbxRuta.SelectedItem != null)
            {
                ProveedorActual.Ruta = (Ruta)cbxRuta.SelectedItem;
            }

            if(cbxTipoDocumento.SelectedItem != null)
            {
                ProveedorActual.TipoIdentificacion = ((TipoDocumento)cbxTipoDocumento.SelectedItem).Id;
            }

            // Every text field goes through ToTextDatabase and Capitalize, except NombrePredio,
            // which is not capitalized, and Correo, which is only trimmed.
            ProveedorActual.Identificacion = txbIdentificacion.Text.ToTextDatabase().Capitalize();
            ProveedorActual.Nombres = txbNombres.Text.ToTextDatabase().Capitalize();
            ProveedorActual.Apellidos = txbApellidos.Text.ToTextDatabase().Capitalize();
            ProveedorActual.Alias = txbAlias.Text.ToTextDatabase().Capitalize();
            ProveedorActual.Telefono = txbTelefono.Text.ToTextDatabase().Capitalize();
            ProveedorActual.Direccion = txbDireccion.Text.ToTextDatabase().Capitalize();
            ProveedorActual.NombrePredio = txbNombrePredio.Text.ToTextDatabase();
            ProveedorActual.Correo = txbCorreo.Text.Trim();

            // A comma is replaced with a dot and the text is parsed with the invariant culture, so
            // "4,6" and "4.6" both give 4.6. An empty or unparsable box yields null rather than
            // zero.
            if (decimal.TryParse(txbLatitud.Text.Replace(',', '.'),
                System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture,
                out decimal lat))
            {
                ProveedorActual.Latitud = lat;
            }
            else
            {
                ProveedorActual.Latitud = null;
            }

            if (decimal.TryParse(txbLongitud.Text.Replace(',', '.'),
                System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture,
                out decimal lng))
            {
                ProveedorActual.Longitud = lng;
            }
            else
            {
                ProveedorActual.Longitud = null;
            }

            // Entidad is always taken from the logged-in session user, replacing whatever the
            // object already held.
            ProveedorActual.Entidad = Sesion.UsuarioActual.Entidad;

            return ProveedorActual;
        }

        public void SetObjeto(Proveedor objeto)
        {
            ProveedorActual = objeto;

            // objeto.Ruta must be non-null here, because its Id is read without a check.
            cbxRuta.SelectedValue = ProveedorActual.Ruta.Id;
            cbxTipoDocumento.SelectedValue = ProveedorActual.TipoIdentificacion;
            txbIdentificacion.Text = ProveedorActual.Identificacion;
            txbNombres.Text = ProveedorActual.Nombres;
            txbApellidos.Text = ProveedorActual.Apellidos;
            txbAlias.Text = ProveedorActual.Alias;
            txbTelefono.Text = ProveedorActual.Telefono;
            txbDireccion.Text = ProveedorActual.Direccion;
            txbNombrePredio.Text = ProveedorActual.NombrePredio;
            txbCorreo.Text = ProveedorActual.Correo;
            // Missing coordinates are shown as empty text, which GetObjeto parses back to null.
            txbLatitud.Text = ProveedorActual.Latitud?.ToString() ?? "";
            txbLongitud.Text = ProveedorActual.Longitud?.ToString() ?? "";
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Passes null as the window result, the same value BtnCrearRuta_Click treats as
            // nothing created.
            Wind.Close(null, this);
        }

        private async void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            ProveedorActual = GetObjeto();

            // Validar rango de coordenadas si se proporcionaron
            if (ProveedorActual.Latitud != null && (ProveedorActual.Latitud < -4.0m || ProveedorActual.Latitud > 12.5m))
            {
                Mensaje.Show("La Latitud debe estar entre -4.0 y 12.5 (rango Colombia).", "Datos Inválidos");
                return;
            }
            if (ProveedorActual.Longitud != null && (ProveedorActual.Longitud < -81.0m || ProveedorActual.Longitud > -66.5m))
            {
                Mensaje.Show("La Longitud debe estar entre -81.0 y -66.5 (rango Colombia).", "Datos Inválidos");
                return;
            }

            Comando comandoGuardar = new Comando();

            Loading.SetCargando(this, "Guardando...");
                comandoGuardar = await Task.Run(() =>
                {
                    return BusinessService.Guardar(ProveedorActual);
                });
            Loading.RemoveCargando(this);

            switch(comandoGuardar.TipoRespuesta)
            {
                case TipoRespuesta.Exito:
                    Mensaje.Show("Datos Guardados.");
                    // Only Exito closes the window and returns the saved object; both error cases
                    // leave the form open for correction.
                    Wind.Close(ProveedorActual, this);
                    break;
                case TipoRespuesta.ErrorInterno:
                    Mensaje.Show(comandoGuardar.Error, "Error Interno");
                    break;
                case TipoRespuesta.DatosInvalidos:
                    Mensaje.Show(comandoGuardar.Error, "Datos Inválidos");
                    break;
            }
        }

        private void BtnCrearRuta_Click(object sender, RoutedEventArgs e)
        {
            frmRutaReg frm = new frmRutaReg();
            // A non-null result from the route form means a route was created, so the list is
            // reloaded.
            object ruta = Wind.Mostrar(frm, "Crear Nueva Ruta", this, 250, 300, false, false, false);
            
            if(ruta != null)
            {
                CargarRutas();
            }
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("^[0-9]*$");
            // Checks the text as it would look after inserting the typed characters at the caret.
            // With "12" in the box, typing "a" gives "12a", which fails, so the input is
            // swallowed.
            e.Handled = !regex.IsMatch((sender as TextBox).Text.Insert((sender as TextBox).SelectionStart, e.Text));
        }

        private void DecimalInput(object sender, TextCompositionEventArgs e)
        {
            // Allows an optional leading minus, digits, and at most one dot or comma. Typing ","
            // after "4." gives "4.,", which is blocked, while "-" in an empty box is accepted.
            Regex regex = new Regex("^-?[0-9]*[.,]?[0-9]*$");
            string textoResultado = (sender as TextBox).Text.Insert((sender as TextBox).SelectionStart, e.Text);
            e.Handled = !regex.IsMatch(textoResultado);
        }
    }
}
