// Stand-in de MaterialDesignThemes: los controles que usan las pantallas, con plantillas simples en
// Themes/Generic.xaml. Los íconos son arte en blanco.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace MaterialDesignThemes.Wpf
{
    /// <summary>Tarjeta: su contenido sobre su fondo.</summary>
    public class Card : ContentControl
    {
        static Card()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Card), new FrameworkPropertyMetadata(typeof(Card)));
        }
    }

    public enum ColorZoneMode
    {
        /// <summary>
        /// MaterialDesignThemes defines more modes, such as PrimaryLight, PrimaryMid, Accent and
        /// Inverted, but this stub has only these two.
        /// </summary>
        Standard, PrimaryDark
    }

    /// <summary>Zona de color: su contenido sobre su fondo.</summary>
    public class ColorZone : ContentControl
    {
        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register(nameof(Mode), typeof(ColorZoneMode), typeof(ColorZone), new PropertyMetadata(ColorZoneMode.Standard));

        public ColorZoneMode Mode
        {
            get { return (ColorZoneMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        static ColorZone()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorZone), new FrameworkPropertyMetadata(typeof(ColorZone)));
        }
    }

    /// <summary>Con IsRightDrawerOpen muestra RightDrawerContent a la derecha, sobre el contenido.</summary>
    public class DrawerHost : ContentControl
    {
        /// <summary>
        /// Only the right drawer exists here, whereas the DrawerHost in MaterialDesignThemes also
        /// has left, top and bottom drawers.
        /// </summary>
        public static readonly DependencyProperty IsRightDrawerOpenProperty =
            DependencyProperty.Register(nameof(IsRightDrawerOpen), typeof(bool), typeof(DrawerHost), new PropertyMetadata(false));

        public static readonly DependencyProperty RightDrawerContentProperty =
            DependencyProperty.Register(nameof(RightDrawerContent), typeof(object), typeof(DrawerHost), new PropertyMetadata(null));

        public bool IsRightDrawerOpen
        {
            get { return (bool)GetValue(IsRightDrawerOpenProperty); }
            set { SetValue(IsRightDrawerOpenProperty, value); }
        }

        public object RightDrawerContent
        {
            get { return GetValue(RightDrawerContentProperty); }
            set { SetValue(RightDrawerContentProperty, value); }
        }

        static DrawerHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DrawerHost), new FrameworkPropertyMetadata(typeof(DrawerHost)));
        }
    }

    public enum PackIconKind
    {
        /// <summary>
        /// The stub lists only the kinds these screens use, while the real PackIconKind has
        /// thousands.
        /// </summary>
        Account, AccountKey, AlertCircle, AlertCircleOutline, Cash, CashMultiple, CashPlus, CheckCircle, Cog,
        CurrencyUsd, Delete, FileDocument, MinusCircleOutline, Pencil,
        SignalCellular1, SignalCellular2, SignalCellular3, SignalCellularOutline, WifiOff,
        Truck, Water, WindowClose, WindowMaximize, WindowMinimize
    }

    /// <summary>Ícono: arte en blanco del tamaño pedido.</summary>
    public class PackIcon : Control
    {
        public static readonly DependencyProperty KindProperty =
            DependencyProperty.Register(nameof(Kind), typeof(PackIconKind), typeof(PackIcon), new PropertyMetadata(default(PackIconKind)));

        public PackIconKind Kind
        {
            get { return (PackIconKind)GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }

        static PackIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(typeof(PackIcon)));
        }
    }

    public static class TextFieldAssist
    {
        public static readonly DependencyProperty UnderlineBrushProperty =
            DependencyProperty.RegisterAttached("UnderlineBrush", typeof(System.Windows.Media.Brush), typeof(TextFieldAssist), new PropertyMetadata(null));

        public static System.Windows.Media.Brush GetUnderlineBrush(DependencyObject elemento) => (System.Windows.Media.Brush)elemento.GetValue(UnderlineBrushProperty);
        public static void SetUnderlineBrush(DependencyObject elemento, System.Windows.Media.Brush valor) => elemento.SetValue(UnderlineBrushProperty, valor);
    }
}
