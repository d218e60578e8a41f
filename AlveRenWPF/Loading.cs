/*
 * Lays a translucent cover, holding a text and an indeterminate progress bar, over a
 * FrameworkElement through that element's adorner layer. SetCargando finds or adds the single
 * Cubierta for the control and updates its text and brush, and RemoveCargando takes the cover off.
 * Both do nothing when the control has no adorner layer, for example when it is not yet under a
 * window or an AdornerDecorator.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace AlveRen.WPF
{
    /// <summary>
    /// Muestra un texto de espera sobre un control y lo bloquea hasta RemoveCargando.
    /// </summary>
    public static class Loading
    {
        public static void SetCargando(this FrameworkElement control, string texto = "Cargando...", Brush fondo = null)
        {
            AdornerLayer capa = AdornerLayer.GetAdornerLayer(control);
            if (capa == null) return;
            Cubierta cubierta = Buscar(capa, control);
            // Because an existing cover is reused, repeated calls only change the text and brush,
            // and a single RemoveCargando clears it.
            if (cubierta == null) capa.Add(cubierta = new Cubierta(control));
            // The default brush is white at alpha 0x99, which is 153 of 255 or about 60% opaque,
            // so the control stays faintly visible underneath.
            cubierta.Mostrar(texto ?? "Cargando...", fondo ?? new SolidColorBrush(Color.FromArgb(0x99, 0xFF, 0xFF, 0xFF)));
        }

        public static void RemoveCargando(this FrameworkElement control)
        {
            AdornerLayer capa = AdornerLayer.GetAdornerLayer(control);
            Cubierta cubierta = capa == null ? null : Buscar(capa, control);
            if (cubierta != null) capa.Remove(cubierta);
        }

        static Cubierta Buscar(AdornerLayer capa, FrameworkElement control) =>
            capa.GetAdorners(control)?.OfType<Cubierta>().FirstOrDefault();

        /// <summary>Cubre el control entero y recibe sus clics mientras está.</summary>
        class Cubierta : Adorner
        {
            readonly Border panel = new Border();
            readonly TextBlock lbTexto = new TextBlock { FontSize = 16, FontWeight = FontWeights.SemiBold, HorizontalAlignment = HorizontalAlignment.Center };

            public Cubierta(UIElement control) : base(control)
            {
                panel.Child = new StackPanel
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    Children = { lbTexto, new ProgressBar { IsIndeterminate = true, Width = 200, Height = 6, Margin = new Thickness(0, 8, 0, 0) } }
                };
                AddVisualChild(panel);
            }

            public void Mostrar(string texto, Brush fondo)
            {
                lbTexto.Text = texto;
                panel.Background = fondo;
            }

            /// <summary>
            /// The adorner owns one visual, the Border registered with AddVisualChild in the
            /// constructor, and these two overrides let WPF find it for layout and rendering.
            /// </summary>
            protected override int VisualChildrenCount => 1;
            protected override Visual GetVisualChild(int index) => panel;

            protected override Size MeasureOverride(Size constraint)
            {
                // The cover ignores the constraint and takes the adorned element's rendered size,
                // so it matches the control exactly.
                panel.Measure(AdornedElement.RenderSize);
                return AdornedElement.RenderSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                panel.Arrange(new Rect(finalSize));
                return finalSize;
            }
        }
    }
}
