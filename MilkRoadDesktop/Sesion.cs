using MilkRoadModel;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MilkRoadDesktop
{
    /// <summary>
    /// Usuario que inició sesión. Sin campos estáticos de tipos WPF, para que se pueda usar fuera de
    /// la interfaz.
    /// </summary>
    public static class Sesion
    {
        public static Usuario UsuarioActual { get; set; }

        /// <summary>Logo de la entidad del usuario (imagen en base64), o null si no tiene.</summary>
        public static ImageSource LogoEmpresa
        {
            get
            {
                string logo = UsuarioActual?.Entidad?.Logo;
                if (string.IsNullOrWhiteSpace(logo)) return null;
                var imagen = new BitmapImage();
                imagen.BeginInit();
                imagen.CacheOption = BitmapCacheOption.OnLoad;
                imagen.StreamSource = new MemoryStream(Convert.FromBase64String(logo));
                imagen.EndInit();
                imagen.Freeze();
                return imagen;
            }
        }

        /// <summary>Quita el usuario y el menú y vuelve al inicio de sesión.</summary>
        public static void CerrarSesion()
        {
            UsuarioActual = null;
            ((MainWindow)Application.Current.MainWindow).MostrarLogin();
        }
    }
}
