/*
 * A user control whose Stroke property copies each newly set brush onto both path137 and path122.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AlveRen.WPF
{
    /// <summary>
    /// Lógica de interacción para SelleTraLogo.xaml
    /// </summary>
    public partial class SelleTraLogo : UserControl
    {
        /// <summary>Pincel de los trazos del logo.</summary>
        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register(nameof(Stroke), typeof(Brush), typeof(SelleTraLogo),
                new PropertyMetadata(null, (d, e) => ((SelleTraLogo)d).path137.Stroke = ((SelleTraLogo)d).path122.Stroke = (Brush)e.NewValue));

        /// <summary>
        /// The callback runs only when the value changes, so with the null default both paths keep
        /// their own strokes until Stroke is first set.
        /// </summary>
        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        public SelleTraLogo()
        {
            InitializeComponent();
        }
    }
}
