// Stand-in de MaterialDesignThemes: el Hint de un TextBox o ComboBox se muestra dentro del control
// mientras está vacío.
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    public static class HintAssist
    {
        public static readonly DependencyProperty HintProperty =
            DependencyProperty.RegisterAttached("Hint", typeof(object), typeof(HintAssist), new PropertyMetadata(null, HintCambiado));

        /// <summary>
        /// This value is stored but never read, so the hint never floats above the text as it does
        /// in MaterialDesignThemes; it is only hidden once the field has content.
        /// </summary>
        public static readonly DependencyProperty IsFloatingProperty =
            DependencyProperty.RegisterAttached("IsFloating", typeof(bool), typeof(HintAssist), new PropertyMetadata(false));

        public static object GetHint(DependencyObject elemento) => elemento.GetValue(HintProperty);
        public static void SetHint(DependencyObject elemento, object valor) => elemento.SetValue(HintProperty, valor);
        public static bool GetIsFloating(DependencyObject elemento) => (bool)elemento.GetValue(IsFloatingProperty);
        public static void SetIsFloating(DependencyObject elemento, bool valor) => elemento.SetValue(IsFloatingProperty, valor);

        static void HintCambiado(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only TextBox and ComboBox get a hint here, while MaterialDesignThemes also shows the
            // hint in a PasswordBox that uses its style.
            if (d is TextBox texto) texto.TextChanged += (s, a) => Actualizar(texto, null);
            else if (d is ComboBox combo) combo.SelectionChanged += (s, a) => Actualizar(combo, null);
            else return;
            ((FrameworkElement)d).Loaded += Actualizar;
        }

        static void Actualizar(object sender, RoutedEventArgs e)
        {
            var elemento = (Control)sender;
            var capa = AdornerLayer.GetAdornerLayer(elemento);
            if (capa == null) return;
            var marca = capa.GetAdorners(elemento)?.OfType<Marca>().FirstOrDefault();
            bool vacio = elemento is TextBox texto ? texto.Text.Length == 0 : ((ComboBox)elemento).SelectedItem == null;
            if (vacio && marca == null) capa.Add(new Marca(elemento, GetHint(elemento)?.ToString()));
            else if (!vacio && marca != null) capa.Remove(marca);
        }

        class Marca : Adorner
        {
            readonly string texto;

            public Marca(UIElement elemento, string texto) : base(elemento)
            {
                this.texto = texto ?? "";
                IsHitTestVisible = false;
                elemento.IsVisibleChanged += (s, e) => InvalidateVisual();
            }

            protected override void OnRender(DrawingContext dibujo)
            {
                var elemento = (Control)AdornedElement;
                if (!elemento.IsVisible) return;
                var formato = new FormattedText(texto, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                    new Typeface(elemento.FontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                    elemento.FontSize, Brushes.Gray, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                dibujo.DrawText(formato, new Point(elemento.Padding.Left + 4, (elemento.ActualHeight - formato.Height) / 2));
            }
        }
    }
}
