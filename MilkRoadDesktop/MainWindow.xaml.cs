/*
 * Main window that fills the shared menu control with the app name, the description, the server
 * host and a fixed list of screens, each with the roles allowed to open it, and then starts on the
 * login screen. After a successful login, frmLogin calls MostrarMenu, which clears the content and
 * builds the buttons for the session user's role. MostrarLogin removes those buttons again.
 */
using AlveRen.WPF;
using MaterialDesignThemes.Wpf;
using MilkRoadDesktop.Vistas;
using MilkRoadModel;
using System.Collections.Generic;
using System.Windows;

namespace MilkRoadDesktop
{
    public partial class MainWindow : Window
    {
        const string Vistas = "MilkRoadDesktop.Vistas";
        const string Administrador = "ADMINISTRADOR";
        /// <summary>
        /// Roles are comma-separated with no spaces. The tests show that ValidarRolAdmitido matches
        /// only exact, case-sensitive entries, so a space after the comma would hide the entry from
        /// that role.
        /// </summary>
        const string Todos = "ADMINISTRADOR,TRANSPORTADOR";

        public MainWindow()
        {
            InitializeComponent();
            // This is registered first so that Mensaje.Show has an owner window from the very
            // first dialog.
            Data.PantallaPrincipal = this;
            menuPrincipal.windowActual = this;
            menuPrincipal.Titulo = DataConec.NombreApp;
            menuPrincipal.Nombre = DataConec.NombreApp;
            menuPrincipal.Descripcion = DataConec.DescripcionApp;
            // Split(':')[0] keeps only the text before the first colon, so for a value of
            // host:8080 the menu shows host.
            menuPrincipal.WebService = DataConec.UrlWebService.Split(':')[0];
            menuPrincipal.Menus = new List<MenuLista>
            {
                new MenuLista { Nombre = "Proveedores", Formulario = "frmProveedorMain", AssemblyLocation = Vistas, RolesAdmitidos = Administrador, Icono = PackIconKind.Account },
                new MenuLista { Nombre = "Transportadores", Formulario = "frmTransportadorMain", AssemblyLocation = Vistas, RolesAdmitidos = Administrador, Icono = PackIconKind.Truck },
                new MenuLista { Nombre = "Recolección", Formulario = "frmRecoleccionMain", AssemblyLocation = Vistas, RolesAdmitidos = Todos, Icono = PackIconKind.Water },
                new MenuLista { Nombre = "Valor Litro", Formulario = "frmValorLitroMain", AssemblyLocation = Vistas, RolesAdmitidos = Administrador, Icono = PackIconKind.CurrencyUsd },
                new MenuLista { Nombre = "Recibos de Pago", Formulario = "frmReciboPagoMain", AssemblyLocation = Vistas, RolesAdmitidos = Administrador, Icono = PackIconKind.FileDocument },
                new MenuLista { Nombre = "Anticipos", Formulario = "frmAnticipoMain", AssemblyLocation = Vistas, RolesAdmitidos = Administrador, Icono = PackIconKind.CashMultiple },
                new MenuLista { Nombre = "Pagos Transportadores", Formulario = "frmPagoTransportadorMain", AssemblyLocation = Vistas, RolesAdmitidos = Administrador, Icono = PackIconKind.Cash },
                new MenuLista { Nombre = "Nuevo Pago Transportador", Formulario = "frmPagoTransportadorReg", AssemblyLocation = Vistas, RolesAdmitidos = Administrador, Icono = PackIconKind.CashPlus },
                new MenuLista { Nombre = "Parámetros", Formulario = "frmParametroReg", AssemblyLocation = Vistas, RolesAdmitidos = Administrador, Icono = PackIconKind.Cog },
                new MenuLista { Nombre = "Opciones de Usuario", Formulario = "frmUsuarioOpciones", AssemblyLocation = Vistas, RolesAdmitidos = Todos, Icono = PackIconKind.AccountKey },
            };
            // This is called last so that the menu list and titles are already set when the login
            // screen is shown and the buttons are removed.
            MostrarLogin();
        }

        /// <summary>Sin menú, con el inicio de sesión en la pantalla.</summary>
        public void MostrarLogin()
        {
            menuPrincipal.QuitarBotones();
            menuPrincipal.Contenido = new frmLogin();
        }

        /// <summary>El menú del rol del usuario que inició sesión.</summary>
        public void MostrarMenu()
        {
            // Sesion.UsuarioActual must already be set, as frmLogin does; if it is null, this line
            // throws.
            menuPrincipal.Contenido = null;
            menuPrincipal.CargarBotones(Sesion.UsuarioActual.Rol);
        }
    }
}
