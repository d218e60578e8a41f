/*
 * Shows a MessageBox owned by the last window in Wind.Ventanas, or else by Data.PantallaPrincipal,
 * so it stays above that window; when neither is set, the box opens with no owner.
 */
using System.Linq;
using System.Windows;

namespace AlveRen.WPF
{
    public static class Mensaje
    {
        /// <summary>Mensaje sobre el diálogo abierto, o sobre la pantalla principal.</summary>
        public static MessageBoxResult Show(string texto, string titulo = "Información", MessageBoxButton botones = MessageBoxButton.OK, MessageBoxImage imagen = MessageBoxImage.None)
        {
            Window dueño = Wind.Ventanas.LastOrDefault() ?? Data.PantallaPrincipal;
            if (dueño == null) return MessageBox.Show(texto, titulo, botones, imagen);
            return MessageBox.Show(dueño, texto, titulo, botones, imagen);
        }
    }
}
