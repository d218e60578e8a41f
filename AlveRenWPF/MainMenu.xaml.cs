/*
 * Hosts an application shell inside a window: logo and title labels, a left column of buttons
 * built from Menus for one role, and a content area where a clicked entry's UserControl is created
 * by reflection. Once loaded with WebService set, it pings that host every half second, shows link
 * quality in an icon and disables the content area after three failures in a row, until a ping
 * succeeds again. Hovering the left panel widens it and fades the trademark in, and leaving
 * shrinks it. windowActual must be set before load, since the chrome handlers act on it, and
 * CerrarVentana ends the ping loop.
 */
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace AlveRen.WPF
{
    /// <summary>
    /// Interaction logic for MainMenu.xaml
    /// </summary>
    public partial class MainMenu : UserControl
    {
        /// <summary>
        /// Set from windowActual on each load, so it holds the window of the most recently loaded
        /// instance.
        /// </summary>
        public static Window windowStatic { get; set; }
        public Window windowActual { get; set; }
        public List<MenuLista> Menus { get; set; }
        public string WebService { get; set; }
        public string Titulo
        {
            get { return lbInfo.Text; }
            set { lbInfo.Text = value; }
        }

        public string Nombre
        {
            get { return lbNombre.Text; }
            set { lbNombre.Text = value; }
        }
        public string Descripcion
        {
            get { return lbDescripcion.Text; }
            set { lbDescripcion.Text = value; }
        }
        public Brush TextTitlesColor { get; set; }

        public object Contenido
        {
            get { return pnlPantallas.Content; }
            set { pnlPantallas.Content = value; }
        }

        public ImageSource Imagen
        {
            get { return Logo.Source; }
            set { Logo.Source = value; }
        }

        public bool TrademarkVisible { get; set; }

        /// <summary>
        /// When false, hovering no longer expands the panel, though leaving it still calls
        /// OcultarBotones.
        /// </summary>
        public bool AutoExpandirBotones { get; set; } = true;

        /// <summary>
        /// Consecutive failed pings; any successful ping resets it to 0.
        /// </summary>
        int cantFallas = 0;
        /// <summary>
        /// Cleared on MouseLeave, so an expand still waiting out its 300 ms delay is dropped if the
        /// pointer has already left.
        /// </summary>
        bool mouseAdentro = false;
        /// <summary>
        /// Static because the ToolTip metadata is overridden for the whole process, not per
        /// instance.
        /// </summary>
        static bool duracionToolTip = false;
        /// <summary>
        /// Latest requested trademark state; a delayed hide in AnimateTradeMark checks it so it
        /// does not hide after a newer expand.
        /// </summary>
        bool tradeMarkGrande = false;


        public MainMenu()
        {
            InitializeComponent();

            pnlIzquierdo.MouseEnter += pnlIzquierdo_MouseEnter;
            pnlIzquierdo.MouseLeave += pnlIzquierdo_MouseLeave;
            Botones.Children.Clear();
            imgSmall.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Stores the zoom in Data.ZoomFactor, which Wind reads when sizing and scaling its
        /// dialogs, and scales mainPanel on both axes, replacing any LayoutTransform that is not a
        /// ScaleTransform; a scale of 1.25 draws the panel at 125 percent.
        /// </summary>
        void ScaleWindow(double scale)
        {
            Data.ZoomFactor = scale;

            FrameworkElement formScale = mainPanel;

            ScaleTransform scaleTransform = formScale.LayoutTransform as ScaleTransform;
            if (scaleTransform == null)
            {
                formScale.LayoutTransform = new ScaleTransform(1, 1);
                scaleTransform = formScale.LayoutTransform as ScaleTransform;
            }

            scaleTransform.ScaleX = scale;
            scaleTransform.ScaleY = scale;
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {


            windowStatic = windowActual;

            // Title colors are applied before the design-mode check, so they also show in the
            // designer.
            if (TextTitlesColor != null)
            {



                lbNombre.Foreground = TextTitlesColor;
                lbDescripcion.Foreground = TextTitlesColor;
            }

            if (DesignerProperties.GetIsInDesignMode(this)) return;

            // Overriding metadata twice for the same type throws, so it is done only on the first
            // load in the process.
            if (!duracionToolTip)
            {
                // Int32.MaxValue milliseconds keeps every tooltip open for as long as the pointer
                // stays on it.
                ToolTipService.ShowDurationProperty.OverrideMetadata(typeof(DependencyObject), new FrameworkPropertyMetadata(Int32.MaxValue));
                duracionToolTip = true;
            }

            // Each pass waits 500 ms and pings on a thread-pool thread; this async handler resumes
            // on the UI thread afterwards, so the icon and panel updates below need no
            // dispatching.
            while (!detener && WebService != null)
            {
                await Task.Run(() => System.Threading.Thread.Sleep(500));
                var ping = await Task.Run(() => PingHost(WebService));

                bool HayInternet = false;
                // A null reply, from a PingException caught in PingHost, counts the same as a
                // status other than Success.
                if (ping != null) HayInternet = ping.Status == IPStatus.Success;

                // The thresholds are checked in order and later ones overwrite earlier ones: under
                // 200 ms gives Buena, 200 Aceptable, over 400 Mala, over 600 Muy Mala.
                if (HayInternet)
                {
                    cantFallas = 0;
                    lbCalidadInternet.Text = "Calidad\r\nInternet";
                    if (ping.RoundtripTime < 200)
                    {
                        IconoInternet.Kind = PackIconKind.SignalCellular3;
                        IconoInternet.Foreground = Brushes.Green;
                        IconoInternet.ToolTip = "Buena";
                    }
                    if (ping.RoundtripTime >= 200)
                    {
                        IconoInternet.Kind = PackIconKind.SignalCellular2;
                        IconoInternet.Foreground = Brushes.Orange;
                        IconoInternet.ToolTip = "Aceptable";
                    }
                    if (ping.RoundtripTime > 400)
                    {
                        IconoInternet.Kind = PackIconKind.SignalCellular1;
                        IconoInternet.Foreground = Brushes.OrangeRed;
                        IconoInternet.ToolTip = "Mala";
                    }
                    if (ping.RoundtripTime > 600)
                    {
                        IconoInternet.Kind = PackIconKind.SignalCellularOutline;
                        IconoInternet.Foreground = Brushes.Red;
                        IconoInternet.ToolTip = "Muy Mala";
                    }
                    // For a 250 ms round trip the tooltip reads Aceptable @Ping: 250.
                    IconoInternet.ToolTip += " @Ping: " + ping.RoundtripTime;
                    // Re-enables the content area after an outage locked it.
                    pnlPantallas.IsEnabled = true;
                }
                else
                {
                    // The first two failures in a row only change the icon and label; the third
                    // makes cantFallas 3 and locks the content area.
                    cantFallas++;
                    IconoInternet.Kind = PackIconKind.WifiOff;
                    IconoInternet.Foreground = Brushes.Red;
                    IconoInternet.ToolTip = "Sin Internet.";
                    lbCalidadInternet.Text = "No hay\r\nInternet";
                    if (cantFallas > 2) pnlPantallas.IsEnabled = false; //(desactiva los usercontrols).. bloquea la pantalla por completo
                }
            }
        }

        /// <summary>
        /// Returns the reply, or null when Send raises a PingException; other exceptions propagate.
        /// The Ping is disposed in every case.
        /// </summary>
        public static PingReply PingHost(string nameOrAddress)
        {
            Ping pinger = null;
            PingReply reply = null;
            try
            {
                pinger = new Ping();
                reply = pinger.Send(nameOrAddress);
            }
            catch (PingException)
            {
                // Discard PingExceptions
            }
            finally
            {
                if (pinger != null)
                {
                    pinger.Dispose();
                }
            }
            return reply;
        }

        /// <summary>
        /// Rebuilds the left column: clears it, then adds one flat button per Menus entry whose
        /// role list contains rol, in list order, so Menus must be set first. Each button keeps its
        /// entry in Tag for Button_Click.
        /// </summary>
        public void CargarBotones(string rol)
        {
            QuitarBotones();
            foreach (var m in Menus)
            {
                if (m.ValidarRolAdmitido(rol))
                {
                    Button btn = new Button();
                    btn.Margin = new Thickness(0, 3, 0, 3);
                    btn.HorizontalContentAlignment = HorizontalAlignment.Left;
                    btn.Tag = m;
                    btn.Click += Button_Click;
                    btn.Style = (Style)FindResource("MaterialDesignFlatButton");
                    btn.ToolTip = m.Nombre;
                    // Icon and label use the title color, falling back to the SecondaryHueMidBrush
                    // resource when none is set.
                    Grid boton = new Grid()
                    {
                        Children = {
                            new PackIcon
                            {
                                Height = 25,
                                Width = 25,
                                Margin = new Thickness(0, 0, 10, 0),
                                Foreground = TextTitlesColor != null ? TextTitlesColor : (Brush)FindResource("SecondaryHueMidBrush"),
                                Kind = m.Icono                                
                            },
                            new TextBlock
                            {
                                TextTrimming = TextTrimming.CharacterEllipsis,
                                VerticalAlignment = VerticalAlignment.Center,
                                FontWeight = FontWeights.Bold,
                                Foreground = TextTitlesColor != null ? TextTitlesColor : (Brush)FindResource("SecondaryHueMidBrush"),
                                Text = m.Nombre
                            }
                        }
                    };
                    // An Auto column for the icon and a star column for the label lets long names
                    // trim with an ellipsis instead of widening the button.
                    boton.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    boton.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    Grid.SetColumn(boton.Children[0], 0);
                    Grid.SetColumn(boton.Children[1], 1);
                    btn.Content = boton;
                    Botones.Children.Add(btn);
                }
            }
        }

        public void QuitarBotones()
        {
            Botones.Children.Clear();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            AbrirMenu((MenuLista)btn.Tag);
        }

        /// <summary>
        /// Builds the type name as AssemblyLocation.Formulario, so App.Pantallas and Clientes give
        /// App.Pantallas.Clientes, looks it up in the entry assembly and shows a new instance in
        /// the content area. A missing type, a failing constructor or a type that is not a
        /// UserControl is caught, and the name plus the exception text is shown there as a string
        /// instead.
        /// </summary>
        public void AbrirMenu(MenuLista menu)
        {
            if (menu == null) throw new NullReferenceException("No se estableció el nombre para el menú.");
            string longName = string.Format("{0}.{1}", menu.AssemblyLocation, menu.Formulario);
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            Type typeName = entryAssembly.GetType(longName);
            object o = null;
            try
            {
                o = (UserControl)Activator.CreateInstance(typeName);
            }
            catch (Exception ex)
            {
                o = longName + "\r\n" + ex.ToString();
            }
            pnlPantallas.Content = o;
        }

        public void Unfocus()
        {
            pnlPantallas.Focusable = false;
        }

        private async void pnlIzquierdo_MouseEnter(object sender, MouseEventArgs e)
        {
            mouseAdentro = true;
            if (AutoExpandirBotones)
            {
                await Task.Run(() => System.Threading.Thread.Sleep(300)); //Para que no esten mostrandose y ocultandose constantemente con cada roce del mouse
                if (mouseAdentro) MostrarBotones();
            }
        }

        private void pnlIzquierdo_MouseLeave(object sender, MouseEventArgs e)
        {
            mouseAdentro = false;
            OcultarBotones();
        }

        /// <summary>
        /// Animates the panel to 80 wide, hides its scrollbar and fades the trademark out over 0.4
        /// s. With nulo the panel is also collapsed and its 75-wide spacer column set to 0; the
        /// width animation still runs, and a later MostrarBotones restores both.
        /// </summary>
        public void OcultarBotones(bool nulo = false)
        {
            double ancho = 80;
            if (nulo)
            {
                pnlIzquierdo.Visibility = Visibility.Collapsed;
                colEspacioBarra.Width = new GridLength(0);
                pnlPantallas.Margin = new Thickness(11, 30, 16, 16);
            }
            AnimatePanelBotones(ancho, TimeSpan.FromSeconds(0.2));
            scrollBotones.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            AnimateTradeMark(false, TimeSpan.FromSeconds(0.4));
        }

        /// <summary>
        /// Undoes what OcultarBotones(true) collapses, animates the panel to 300 wide with an
        /// automatic scrollbar and fades the trademark in.
        /// </summary>
        public void MostrarBotones()
        {
            pnlIzquierdo.Visibility = Visibility.Visible;
            colEspacioBarra.Width = new GridLength(75);
            pnlPantallas.Margin = new Thickness(16, 30, 16, 16);
            AnimatePanelBotones(300, TimeSpan.FromSeconds(0.2));
            scrollBotones.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            AnimateTradeMark(true, TimeSpan.FromSeconds(0.5));
        }

        /// <summary>
        /// The animation keeps holding Width after it ends, so width changes must go through this
        /// method; a new animation takes over from the current animated value.
        /// </summary>
        private void AnimatePanelBotones(double newWidth, TimeSpan duration)
        {
            DoubleAnimation animationBtn = new DoubleAnimation(newWidth, duration);
            pnlIzquierdo.BeginAnimation(FrameworkElement.WidthProperty, animationBtn);
        }

        /// <summary>
        /// When hiding, visibility is set to Hidden only after the fade duration, so the fade is
        /// seen before the panel disappears, and only if no expand came in the meantime.
        /// </summary>
        private async void AnimateTradeMark(bool grande, TimeSpan duration)
        {
            // Recorded before any await, so a hide still waiting sees later calls.
            tradeMarkGrande = grande;
            if (TrademarkVisible)
            {
                imgSmall.Visibility = Visibility.Visible;
                pnlTradeMark.Visibility = Visibility.Visible;

                DoubleAnimation animationBtn;
                if (grande) animationBtn = new DoubleAnimation(1, duration);
                else animationBtn = new DoubleAnimation(0, duration);
                pnlTradeMark.BeginAnimation(OpacityProperty, animationBtn);

                if (!grande)
                {
                    await Task.Run(() => System.Threading.Thread.Sleep(duration));
                    if (!tradeMarkGrande) pnlTradeMark.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                // With TrademarkVisible false both trademark elements are collapsed, whatever
                // grande is.
                imgSmall.Visibility = Visibility.Collapsed;
                pnlTradeMark.Visibility = Visibility.Collapsed;
            }
        }









        // Control minimizar, maximizar y mover la ventana

        private void ColorZone_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
	    // Throws if windowActual was not set.
	    windowActual.DragMove();
        }

        private void ColorZone_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            MaximizarVentana();
        }

        private void btnMinimizar_Click(object sender, RoutedEventArgs e)
        {
            windowActual.WindowState = WindowState.Minimized;
        }

        private void btnMaximizar_Click(object sender, RoutedEventArgs e)
        {
            MaximizarVentana();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            CerrarVentana();
        }

        /// <summary>
        /// Toggles between Normal and Maximized; a minimized window is left as it is.
        /// </summary>
        public void MaximizarVentana()
        {
            switch (windowActual.WindowState)
            {
                case WindowState.Normal: windowActual.WindowState = WindowState.Maximized; break;
                case WindowState.Maximized: windowActual.WindowState = WindowState.Normal; break;
            }
        }

        /// <summary>
        /// Checked at the top of each ping loop pass; once set, the loop ends after its current
        /// pass.
        /// </summary>
        bool detener = false;
        public void CerrarVentana()
        {
            detener = true;
            windowActual.Close();
        }
    }
}
