using System.Windows;

namespace AlveRen.WPF
{
    public static class Data
    {
        /// <summary>Escala de las ventanas; MainMenu y Wind multiplican sus tamaños por ella.</summary>
        public static double ZoomFactor { get; set; } = 1;

        /// <summary>Ventana principal: dueña del primer diálogo.</summary>
        public static Window PantallaPrincipal { get; set; }
    }
}
