/*
 * Runs a three-level drill-down for recording milk collection. Loading fills a list of days;
 * clicking a day card loads routes, and clicking a route card loads that route's suppliers with
 * their collections, production litres and transporter for the day. DiaActual and RutaActual hold
 * the current selection and must both be set before supplier loading, which reads them. Buttons
 * open registration dialogs after role and invoice checks, and a non-null dialog result reloads
 * the suppliers so rows and totals refresh. LimpiarRuta and LimpiarProveedor reset the lower
 * levels whenever a higher-level selection changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AlveRen.Sql;
using AlveRen.WPF;
using MaterialDesignThemes.Wpf;
using MilkRoadDesktop.Servicios;
using MilkRoadModel;
using Button = System.Windows.Controls.Button;
using ListView = System.Windows.Controls.ListView;
using Timer = System.Timers.Timer;


namespace MilkRoadDesktop.Vistas
{
    public partial class frmRecoleccionMain : UserControl
    {
        /// <summary>
        /// Set from the clicked day card's Tag, and read by supplier loading and by every button
        /// handler.
        /// </summary>
        public Dia                   DiaActual            { get; set; }
        public Ruta                  RutaActual           { get; set; }
        /// <summary>
        /// Null when no production row exists for the route and day; passed to the production
        /// dialog, where null means creating a row rather than editing one.
        /// </summary>
        public RutaProduccion        RutaProduccionActual { get; set; }
        /// <summary>
        /// Null means the label shows either the route's default transporter or "Sin asignar"
        /// instead of a saved assignment.
        /// </summary>
        public JornadaRuta           JornadaRutaActual    { get; set; }

        /// <summary>
        /// Loaded once when the control loads and reused as the choice list for the transporter
        /// dialog; if it is empty, that dialog is blocked.
        /// </summary>
        public List<Usuario>         Transportadores      { get; set; } = new List<Usuario>();

        public frmRecoleccionMain()
        {
            InitializeComponent();
            // The lists are emptied here and afterwards filled only through ItemsSource.
            lstDias.Items.Clear();
            lstRutas.Items.Clear();
            lstProveedores.Items.Clear();
            // Puts the view in its reset state: no routes, a disabled supplier panel, zero totals
            // and a grey dash for the transporter.
            LimpiarRuta();
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Loading.SetCargando(this, "Cargando Días...");

            List<Dia>      dias;
            // Administrators get the last 30 days and other roles the last 7, which limits how far
            // back a non-administrator can pick a day.
            if (Sesion.UsuarioActual.Rol == "ADMINISTRADOR")
                dias = await Task.Run(()=> Dia.GetUltimosNDias(30));
            else
                dias = await Task.Run(()=> Dia.GetUltimosNDias(7));
            // Runs while the loading overlay is still shown, so the overlay covers both queries.
            Transportadores = await Task.Run(() => Consultas.GetTransportadoresActivos());

            Loading.RemoveCargando(this);

            lstDias.ItemsSource = dias;
        }

        private void LimpiarRuta()
        {
            lstRutas.ItemsSource       = null;
            // A new route list also makes the suppliers, totals and transporter stale, so they are
            // reset as well.
            LimpiarProveedor();
        }

        private void LimpiarProveedor()
        {
            lstProveedores.ItemsSource = null;
            pnlProveedores.IsEnabled   = false;
            lbLitrosRecolectados.Text  = "0";
            lbLitrosProduccion.Text    = "0";
            lbLitrosDiferencia.Text    = "0";

            lbTransportadorJornada.Text       = "—";
            lbTransportadorJornada.Foreground = System.Windows.Media.Brushes.Gray;

            // Cleared so that the production and transporter buttons do not act on the previous
            // route's data before CargarProveedores fills these again.
            RutaProduccionActual = null;
            JornadaRutaActual    = null;

            lbLitrosDiferencia.Foreground = (SolidColorBrush)FindResource("MaterialDesignBody");

        }

        /// <summary>
        /// Declared async void, so callers do not await it and the route list fills after the click
        /// handler has returned.
        /// </summary>
        private async void CargarRutas()
        {
            Loading.SetCargando(this, "Cargando Rutas...");

            var rutas = await Task.Run(() => Consultas.GetRutas());

            Loading.RemoveCargando(this);

            lstRutas.ItemsSource = rutas;
        }

        private async void CargarProveedores()
        {
            Loading.SetCargando(this, "Cargando Proveedores...");
            // The four queries run one after another, each off the UI thread, and all read
            // RutaActual and DiaActual when their lambda runs.
            var proveedores                = await Task.Run(() => Consultas.GetProveedoresPorRuta(RutaActual.Id));
            var recolecciones              = await Task.Run(() => Consultas.GetRecoleccionesPorRutaFecha(RutaActual.Id, DiaActual.Fecha));
            var valoresProduccion          = await Task.Run(() => Consultas.GetProduccionPorRutaFecha(RutaActual.Id, DiaActual.Fecha));
            var jornadas                   = await Task.Run(() => Consultas.GetJornadasPorRutaFecha(RutaActual.Id, DiaActual.Fecha));

            Loading.RemoveCargando(this);


            // Attaches each collection to its supplier object so rows can bind to it and
            // BtnRecoleccion_Click can tell a new measure from an edit.
            foreach (var recoleccion in recolecciones)
            {
                var proveedor                = proveedores.FirstOrDefault(p => p.Id == recoleccion.Proveedor.Id);
                proveedor.RecoleccionDia     = recoleccion;
            }

            // When several rows come back, only the first production row and the first jornada are
            // used.
            if (valoresProduccion.Count > 0) 
                RutaProduccionActual = valoresProduccion[0];

            if (jornadas.Count > 0)
            {
                JornadaRutaActual = jornadas[0];
                lbTransportadorJornada.Text       = JornadaRutaActual.Transportador.Nombre;
                lbTransportadorJornada.Foreground = (SolidColorBrush)FindResource("MaterialDesignBody");
            }
            else if (RutaActual.TransportadorPorDefecto != null)                               
            {
                JornadaRutaActual                 = null;
                lbTransportadorJornada.Text       = RutaActual.TransportadorPorDefecto.Nombre + " (por defecto)";
                lbTransportadorJornada.Foreground = System.Windows.Media.Brushes.Gray;
            }
            else
            {
                JornadaRutaActual                 = null;
                lbTransportadorJornada.Text       = "Sin asignar";
                lbTransportadorJornada.Foreground = System.Windows.Media.Brushes.Gray;
            }

            pnlProveedores.IsEnabled = true;
            lstProveedores.ItemsSource = proveedores;
            // recolectado is the sum of the supplier litres recorded for the route and day.
            // produccion holds the route's production litres, and stays 0 when no production row
            // exists.
            var recolectado = recolecciones.Sum(r => r.CantidadLitros);
            var produccion  = 0m;
            if (RutaProduccionActual != null)  produccion = RutaProduccionActual.CantidadLitros;
            // For example, production 1200 and collected 1150.5 give 49.5 in green, while
            // collected 1250 gives -50 in red; a difference of zero counts as green.
            var diferencia = produccion - recolectado;
            if (diferencia >= 0)
                lbLitrosDiferencia.Foreground = System.Windows.Media.Brushes.Green;
            else
                lbLitrosDiferencia.Foreground = System.Windows.Media.Brushes.Red;

            // The format groups thousands and always shows two decimals, so 1234.5 is shown as
            // 1,234.50.
            lbLitrosRecolectados.Text = recolectado.ToString("#,##0.00");
            lbLitrosProduccion.Text   = produccion.ToString("#,##0.00");
            lbLitrosDiferencia.Text   = diferencia.ToString("#,##0.00");
        }

        private void ItmListaDia_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Returns every generated card to the default colours before the clicked one is
            // highlighted; containers not yet generated come back null and are skipped.
            for (int i = 0; i < lstDias.Items.Count; i++)
            {
                var item = lstDias.ItemContainerGenerator.ContainerFromIndex(i);
                if (item != null)
                {
                    var    card = Controller.FindVisualChild<Card>(item);
                    card.Background = (SolidColorBrush)FindResource("MaterialDesignPaper");
                    card.Foreground = (SolidColorBrush)FindResource("MaterialDesignBody");
                }
            }

            var    c          = (Card)sender;
            c.Background = (SolidColorBrush)FindResource("SecondaryHueMidBrush");
            c.Foreground = (SolidColorBrush)FindResource("SecondaryHueMidForegroundBrush");


            // The card's Tag carries the bound Dia.
            DiaActual = (Dia)c.Tag;
            // Reset comes before the reload so the old routes and suppliers are not shown while
            // the new routes load.
            LimpiarRuta();
            CargarRutas();

        }

        private void ItmListaRuta_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            // Uses the same highlight reset as the day list, applied to the route cards.
            for (int i = 0; i < lstRutas.Items.Count; i++)
            {
                var item = lstRutas.ItemContainerGenerator.ContainerFromIndex(i);
                if (item != null)
                {
                    var    card = Controller.FindVisualChild<Card>(item);

                    card.Background = (SolidColorBrush)FindResource("MaterialDesignPaper");
                    card.Foreground = (SolidColorBrush)FindResource("MaterialDesignBody");
                }
            }

            var c          = (Card)sender;
            c.Background = (SolidColorBrush)FindResource("SecondaryHueMidBrush");
            c.Foreground = (SolidColorBrush)FindResource("SecondaryHueMidForegroundBrush");


            RutaActual = (Ruta)c.Tag;
            LimpiarProveedor();
            // Uses the day already chosen, so a route click only makes sense after a day has been
            // selected.
            CargarProveedores();
        }


        private void ItmListaProveedor_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            
        }

        /// <summary>
        /// Decides whether the measurement dialog may open. An invoiced date blocks every role. An
        /// existing collection is an edit, allowed only to administrators after they confirm. A new
        /// collection on any date other than the server's current date is allowed only to
        /// administrators.
        /// </summary>
        private async void BtnRecoleccion_Click(object sender, RoutedEventArgs e)
        {
            var boton    = (Button)sender;
            var proveedor = (Proveedor)boton.Tag;

            var abrirPopup = true;

            Loading.SetCargando(this,"Verificando...");
            // Any receipt for this supplier on the selected day means the date is already
            // invoiced.
            var recibos = await Task.Run(() => Consultas.GetRecibosProveedorEnFecha(proveedor.Id, DiaActual.Fecha));
            Loading.RemoveCargando(this);

            if (recibos.Count == 0)
            {
                if (proveedor.RecoleccionDia != null)
                {
                    if( Sesion.UsuarioActual.Rol == "ADMINISTRADOR")
                    {
                        var res = Mensaje.Show("Esta a punto de modificar la medida de litros de el proveedor '" + proveedor.NombreCompletoAlias + "' en la fecha " + DiaActual.Fecha.ToString("dd/MM/yyyy")+ "\r\n\r\n¿Esta seguro de continuar?", "Advertencia", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                        if (res != MessageBoxResult.Yes) abrirPopup = false;
                    }
                    else
                    {
                        abrirPopup = false;
                        Mensaje.Show("No dispone de los permisos necesarios para modificar la medida de litros de un proveedor", "Acción Denegada", MessageBoxButton.OK, MessageBoxImage.Stop);
                    }
                }
                else
                {
                    // Compares against the server date rather than the local clock, so a
                    // non-administrator can only register the current day's measure.
                    if(DiaActual.Fecha.Date != TimeHelper.GetServerDateTime().Date && Sesion.UsuarioActual.Rol != "ADMINISTRADOR")
                    {
                        abrirPopup = false;
                        Mensaje.Show("No dispone de los permisos necesarios para registrar medidas de días anteriores", "Acción Denegada", MessageBoxButton.OK, MessageBoxImage.Stop);
                    }
                }
            }
            else
            {
                abrirPopup = false;
                Mensaje.Show("La fecha seleccionada ya esta facturada con el recibo "+ recibos[0].NombreRecibo + "\r\n\r\nNo puede registrar ni modificar recolecciones.", "Fecha ya Facturada", MessageBoxButton.OK, MessageBoxImage.Stop);
            }

            if (abrirPopup)
            {
                // RecoleccionDia is null for a new measure, which lets the dialog tell creating
                // from editing.
                var resultado = Wind.Mostrar(new frmRecoleccionReg { DiaRecoleccion = DiaActual, ProveedorActual = proveedor, RecoleccionActual = proveedor.RecoleccionDia }, "Medida de '" + proveedor.Nombres + "' en el día " + DiaActual.Fecha.ToString("dd/MM/yyyy"), this, 280, 500, false, false, false);
                // A non-null result means the dialog saved something; the reload refreshes the row
                // and the totals.
                if (resultado != null) CargarProveedores();
            }
        }

        private void BtnValorProduccion_Click(object sender, RoutedEventArgs e)
        {
            // Only administrators may open the production dialog, and the current production row
            // is passed so an existing value is edited rather than duplicated.
            if (Sesion.UsuarioActual.Rol == "ADMINISTRADOR")
            {
                var resultado = Wind.Mostrar(new frmRutaProduccionReg { DiaActual = DiaActual, RutaActual = RutaActual, RutaProduccionActual = RutaProduccionActual }, "Medida de Producción en el día " + DiaActual.Fecha.ToString("dd/MM/yyyy"), this, 250);
                if (resultado != null) CargarProveedores();
            }
            else
            {
                Mensaje.Show("No dispone de los permisos necesarios para modificar la medida de litros de Producción", "Acción Denegada", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        private async void BtnTransportadorJornada_Click(object sender, RoutedEventArgs e)
        {
            // Both selections are needed because the dialog title and the new jornada use the day
            // and the route.
            if (DiaActual == null || RutaActual == null)
            {
                Mensaje.Show("Seleccione un día y una ruta primero.", "Sin Selección");
                return;
            }

            if (Sesion.UsuarioActual.Rol != "ADMINISTRADOR")
            {
                Mensaje.Show("No dispone de los permisos necesarios para cambiar el transportador.", "Acción Denegada", MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }

            if (Transportadores.Count == 0)
            {
                Mensaje.Show("No hay transportadores activos registrados.", "Sin Transportadores");
                return;
            }

            // Preselects the saved transporter, falls back to the route default, and passes null
            // when neither exists.
            var resultado = Wind.Mostrar(
                new frmSeleccionTransportador
                {
                    Transportadores         = Transportadores,
                    TransportadorSeleccionado = JornadaRutaActual?.Transportador
                                               ?? RutaActual.TransportadorPorDefecto
                },
                "Transportador de la jornada " + DiaActual.Fecha.ToString("dd/MM/yyyy"),
                this, 200, 350);

            if (resultado == null) return;

            var transportadorElegido = (Usuario)resultado;

            // A new JornadaRuta is built from the current selection each time, with the server
            // time and the current user as registration data.
            var jornada = new JornadaRuta
            {
                Entidad      = Sesion.UsuarioActual.Entidad,
                Ruta         = RutaActual,
                Fecha        = DiaActual.Fecha,
                Transportador = transportadorElegido,
                FechaRegistro = TimeHelper.GetServerDateTime(),
                UsuarioRegistro = Sesion.UsuarioActual
            };

            Loading.SetCargando(this, "Guardando...");
            var comando = await Task.Run(() => BusinessService.GuardarJornadaRuta(jornada));
            Loading.RemoveCargando(this);

            // On success the reload makes the label show the saved transporter; on failure the
            // service's error text is shown and the label keeps its previous value.
            if (comando.TipoRespuesta == TipoRespuesta.Exito)
                CargarProveedores();
            else
                Mensaje.Show(comando.Error, "Error al guardar");
        }

    }
}
