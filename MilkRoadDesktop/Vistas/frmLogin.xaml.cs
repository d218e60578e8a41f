/*
 * Login screen that checks both fields are filled, then queries matching users off the UI thread
 * while a loading cover is shown. It stores the first match as the session user and asks the main
 * window to show the menu.
 */
using AlveRen.WPF;
using MilkRoadDesktop.Servicios;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MilkRoadDesktop.Vistas
{
    public partial class frmLogin : UserControl
    {
        public frmLogin()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            txbUsuario.Focus();
        }

        private async void btnIngresar_Click(object sender, RoutedEventArgs e)
        {
            string login = txbUsuario.Text.Trim();
            string contraseña = txbContraseña.Password;
            // The login is trimmed and must contain text, while the password is taken exactly as
            // typed, so only an empty password is rejected.
            if (string.IsNullOrWhiteSpace(login) || string.IsNullOrEmpty(contraseña))
            {
                Mensaje.Show("Ingrese el usuario y la contraseña.", "Datos Inválidos");
                return;
            }

            Loading.SetCargando(this, "Ingresando...");
            // Task.Run keeps the window responsive during the query, and after the await the code
            // runs on the UI thread again, so it can touch the controls.
            var usuarios = await Task.Run(() => Consultas.GetUsuarioLogin(login, contraseña));
            Loading.RemoveCargando(this);

            if (usuarios.Count == 0)
            {
                Mensaje.Show("Usuario o contraseña incorrectos.", "Acceso Denegado", MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }

            Sesion.UsuarioActual = usuarios[0];
            ((MainWindow)Window.GetWindow(this)).MostrarMenu();
        }
    }
}
