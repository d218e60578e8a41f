/*
 * Shows content in a modal dialog and returns the result it is closed with. Mostrar builds a
 * window, sizes it by Data.ZoomFactor, makes it owned by the topmost open dialog or by
 * Data.PantallaPrincipal, pushes it onto the static Ventanas stack and blocks in ShowDialog. The
 * static Close pops the top dialog and closes it with a result, which Mostrar then returns.
 * Closing any other way pops it in Window_Closing, and Mostrar returns null unless Response was
 * set.
 */
using MaterialDesignThemes.Wpf;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace AlveRen.WPF
{
    /// <summary>
    /// Interaction logic for Wind.xaml
    /// </summary>
    public partial class Wind : Window
    {
        /// <summary>
        /// Open dialogs in opening order; the last is the top, used as owner for the next dialog
        /// and as the target of Close.
        /// </summary>
        public static List<Wind> Ventanas = new List<Wind>();
        public object Response { get; set; }
        public object ParentAct { get; set; }
        public Brush ColorFondo { get; set; }
	    public bool ModoTransparente { get; set; }

        public Wind()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ScaleWindow(Data.ZoomFactor);
        }

        public static object Show(object _contenido, string _titulo, object _parent, int _heigth = 0, int _width = 0, bool muestraenbarra = false, bool maximizado = false, bool modoTransparente = false)
        {
            return Mostrar(_contenido, _titulo, _parent, _heigth, _width, muestraenbarra, maximizado, modoTransparente);
	}

        public static object Mostrar(object _contenido, string _titulo, object _parent, int _heigth = 0, int _width = 0, bool muestraenbarra = false, bool maximizado = false, bool modoTransparente = false)
        {
            Wind ventana = new Wind();
            ventana.ShowInTaskbar = muestraenbarra;
            ventana.Title = _titulo;

            ventana.Titulo.Text = _titulo;
            ventana.ModoTransparente = modoTransparente;

            // Transparent mode replaces the window's whole XAML content with _contenido and
            // forbids resizing; otherwise _contenido goes into the Contenido host.
            if (modoTransparente) 
            {
                ventana.Content = null; //Tengo que anularlo antes si o si
                ventana.Content = _contenido;
                ventana.ResizeMode = ResizeMode.NoResize;
            }
            else
            {
                ventana.Contenido.Content = _contenido;
	        }

            ventana.ParentAct = _parent;

            // A UserControl with all four margins at 0 gets 12 on every side; any nonzero side
            // keeps its margins as they are.
            if (_contenido is UserControl) //Por si no se cargo el Margin de 12px en el xaml de la pantalla que llama a Wind
            {
                UserControl uc = (UserControl)_contenido;
                if (uc.Margin.Bottom == 0 && uc.Margin.Top == 0 && uc.Margin.Left == 0 && uc.Margin.Right == 0) //Siempre pongo esto en el XAML de las ventanas o usercontrols para administrarlo yo.
                    uc.Margin = new Thickness(12);
            }

            if (maximizado) ventana.WindowState = WindowState.Maximized;
            // Adds 20 zoomed units, then scales the sum: 400 at zoom 1.25 gives (400 + 25) × 1.25
            // = 531.25, and 0 gives 500 × 1.25 = 625.
            if (_heigth > 0) ventana.Height = (_heigth + 20*Data.ZoomFactor) * Data.ZoomFactor;
            else ventana.Height = 500*Data.ZoomFactor;

            // A width of 0 or less leaves the XAML width; otherwise it also becomes the minimum
            // width.
            if (_width > 0)
            {
                ventana.MinWidth = _width * Data.ZoomFactor;
                ventana.Width = _width * Data.ZoomFactor;
            }

            // Owning by the top dialog keeps nested dialogs above their caller and centered on it.
            if (Ventanas.Count > 0)
            {
                ventana.Owner = Ventanas[Ventanas.Count - 1];
                ventana.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                ventana.Owner = Data.PantallaPrincipal;
                ventana.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            if (ventana.ParentAct != null)
            {
                // The background comes from a UserControl or, when that cast fails, from a Window;
                // any other parent type throws out of Mostrar.
                try
                {
                    UserControl uc = (UserControl)ventana.ParentAct;
                    ventana.ColorFondo = uc.Background;
                }
                catch
                {
                    Window win = (Window)ventana.ParentAct;
                    ventana.ColorFondo = win.Background;
                }
            }

            // Hooks only a UserControl placed in Contenido, so _contenido shown in transparent
            // mode is not hooked.
            ventana.SubscribirEvento();

            // ShowDialog blocks until the dialog closes, so Response is read only after Cerrar or
            // Window_Closing has run.
            Ventanas.Add(ventana);
            ventana.ShowDialog();
            return ventana.Response;
        }

        /// <summary>
        /// In transparent mode the scale goes on the window's content, which must be a
        /// FrameworkElement, and any transform it had is replaced; otherwise it goes on mainPanel.
        /// </summary>
        void ScaleWindow(double scale)
        {
            FrameworkElement formScale = null;
	    if (ModoTransparente) 
            {
	        formScale = this.Content as FrameworkElement;
                formScale.LayoutTransform = new ScaleTransform(1, 1);
            }
	    else formScale = mainPanel;

            ScaleTransform scaleTransform = formScale.LayoutTransform as ScaleTransform;
            if (scaleTransform == null)
            {
                formScale.LayoutTransform = new ScaleTransform(1, 1);
                scaleTransform = formScale.LayoutTransform as ScaleTransform;
            }

            scaleTransform.ScaleX = scale;
            scaleTransform.ScaleY = scale;
        }

        public void Desactivar()
        {
            Contenido.IsEnabled = false;
        }

        public void Activar()
        {
            Contenido.IsEnabled = true;
        }

        public void SubscribirEvento()
        {
            if (Contenido.Content is UserControl)
            {
                UserControl uc = (UserControl)Contenido.Content;
                uc.IsEnabledChanged += Control_IsEnabledChanged;
            }
        }

        /// <summary>
        /// The close button follows the hosted control's IsEnabled, so disabling the control also
        /// blocks closing through that button.
        /// </summary>
        private void Control_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            brtnCerrar.IsEnabled = (bool)e.NewValue;
        }

        /// <summary>
        /// Always closes the top dialog of Ventanas, whichever control calls it.
        /// </summary>
        public static void Close(object _res, object _control)
        {
            if (Ventanas.Count > 0)
            {
                Wind ventanaCerrada = Ventanas[Ventanas.Count - 1];
                Ventanas.Remove(ventanaCerrada);
                ventanaCerrada.Cerrar(_res);
            }
        }

        private void brtnCerrar_Click(object sender, RoutedEventArgs e)
        {
            Close(null, this);
        }

        /// <summary>
        /// CerradoOk is set before Close so Window_Closing does not pop Ventanas a second time.
        /// </summary>
        public void Cerrar(object _res)
        {
            Response = _res;
            CerradoOk = true;
            this.Close();
        }
        public bool CerradoOk = false;
        /// <summary>
        /// Covers closes that bypass Cerrar, such as the system close; it removes the last entry of
        /// Ventanas, which is this dialog while dialogs close in stack order.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!CerradoOk)
            {
                Wind ventanaCerrada = Ventanas[Ventanas.Count - 1];
                Ventanas.Remove(ventanaCerrada);
            }
        }




        // Control minimizar, maximizar y mover la ventana

        private void ColorZone_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void ColorZone_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            MaximizarVentana();
        }

        /// <summary>
        /// Toggles between Normal and Maximized; a minimized window is left unchanged.
        /// </summary>
        private void MaximizarVentana()
        {
            switch (this.WindowState)
            {
                case WindowState.Normal: this.WindowState = WindowState.Maximized; break;
                case WindowState.Maximized: this.WindowState = WindowState.Normal; break;
            }
        }
    }
}
