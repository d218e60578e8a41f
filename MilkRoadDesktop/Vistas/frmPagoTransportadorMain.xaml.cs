/*
 * A WPF view for paying carriers by fortnight. On load it lists this year's fortnightly periods
 * plus two from the previous year, newest first. Clicking a period highlights its card, stores it
 * in PeriodoActual and reloads the carriers, attaching to each the payment recorded for that
 * period. Clicking a carrier opens frmPagoTransportadorReg for that carrier and period, with the
 * existing payment if there is one, then reloads the list. DetalleDiaPago and ResultadoCalculoPago
 * are plain data holders for a per-day payment breakdown and its total.
 */
using MilkRoadModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using AlveRen.WPF;
using MaterialDesignThemes.Wpf;

namespace MilkRoadDesktop.Vistas
{
    public partial class frmPagoTransportadorMain : UserControl
    {
        public List<Usuario> ListaTransportadores = new List<Usuario>();

        public frmPagoTransportadorMain()
        {
            InitializeComponent();
            lstPeriodos.Items.Clear();
            lstTransportadores.ItemsSource = null;
        }

        public Periodo PeriodoActual { get; set; } 

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Loading.SetCargando(this, "Cargando...");
            var periodosAnt = await Task.Run(() =>
            {
                return Periodo.GetPeriodosPorAño(DateTime.Now.Year-1, TipoPeriodo.Quincena);
            });

            var periodos = await Task.Run(() =>
            {
                return Periodo.GetPeriodosPorAño(DateTime.Now.Year, TipoPeriodo.Quincena);
            });

            // Needs at least two periods in the previous year's list. Insertion order does not
            // matter because the list is sorted descending by FechaInicio on the next line.
            periodos.Insert(0, periodosAnt[0]);
            periodos.Insert(0, periodosAnt[1]);
            periodos = periodos.OrderByDescending(p => p.FechaInicio).ToList();
            Loading.RemoveCargando(this);
            lstPeriodos.ItemsSource = periodos;
        }

        private async void CargarTransportadores()
        {
            // No period has been chosen yet, so nothing is loaded and the panel stays as it is.
            if (PeriodoActual == null)
                return;

            Loading.SetCargando(this, "Cargando...");
            ListaTransportadores = await Task.Run(() => {
                return MilkRoadDesktop.Servicios.Consultas.GetTransportadores();
            });

            var pagos = await Task.Run(() => {
                return MilkRoadDesktop.Servicios.Consultas.GetPagosTransportadorPeriodo(PeriodoActual.FechaInicio, PeriodoActual.FechaFin);
            });
            Loading.RemoveCargando(this);

            // Clears any payment attached by an earlier load, so a carrier with no payment in this
            // period shows none.
            foreach (var u in ListaTransportadores)
                u.PagoTransportadorPeriodo = null;

            foreach (var pago in pagos)
            {
                try
                {
                    // First throws when no carrier matches the payment's carrier Id, and the empty
                    // catch skips that payment. Any other error raised on this line is swallowed
                    // the same way.
                    ListaTransportadores.First(t => t.Id == pago.Transportador.Id).PagoTransportadorPeriodo = pago;
                }
                catch { }
            }

            // Setting null before reassigning forces the ListBox to rebind, even if the same list
            // instance were assigned again.
            lstTransportadores.ItemsSource = null;
            lstTransportadores.ItemsSource = ListaTransportadores;
            lbCant.Text = "Cant. Transportadores: " + ListaTransportadores.Count;
            pnlTransportadores.IsEnabled = true;
        }

        private void ItmListaPeriodo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Deseleccionar todos los items del listbox de periodos
            for (int i = 0; i < lstPeriodos.Items.Count; i++)
            {
                // Returns null for items that have no generated container yet, and those items are
                // skipped.
                DependencyObject container = lstPeriodos.ItemContainerGenerator.ContainerFromIndex(i);
                if (container != null)
                {
                    Card card = Controller.FindVisualChild<Card>(container);
                    if (card != null)
                    {
                        card.Background = (Brush)this.FindResource("MaterialDesignPaper");
                        card.Foreground = (Brush)this.FindResource("MaterialDesignBody");
                    }
                }
            }

            Card ct = (Card)sender;
            ct.Background = (Brush)FindResource("SecondaryHueMidBrush");
            ct.Foreground = (Brush)FindResource("SecondaryHueMidForegroundBrush");
            // The card's Tag holds the Periodo it displays.
            PeriodoActual = (Periodo)ct.Tag;

            //Quitar lista de transportadores al seleccionar el periodo, y deshabilitar el panel
            lstTransportadores.ItemsSource = null;
            // Stays disabled until CargarTransportadores has attached the payments and re-enabled
            // it.
            pnlTransportadores.IsEnabled = false;

            CargarTransportadores();
        }

        private void ItmTransportador_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Usuario u = (Usuario)((Card)sender).Tag;
            lstTransportadores.SelectedIndex = -1;

            frmPagoTransportadorReg frm = new frmPagoTransportadorReg()
            {
                TransportadorActual = u,
                PeriodoActual = PeriodoActual,
            };
            if (u.PagoTransportadorPeriodo != null)
                frm.PagoActual = u.PagoTransportadorPeriodo;

            // Example: a carrier "Ana" with a payment whose NombrePago is "Q1" gets the title
            // "Pago Q1 — Ana". Without a payment the title is "Nuevo Pago — Ana".
            string label = u.PagoTransportadorPeriodo != null ? "Pago " + u.PagoTransportadorPeriodo.NombrePago + " — " + u.Nombre : "Nuevo Pago — " + u.Nombre;
            Wind.Mostrar(frm, label, this, 750, 800, false, false, false);

            // Reloads carriers and payments for the current period, so the cards reflect what is
            // stored after the dialog call.
            CargarTransportadores();
        }
    }

    public class DetalleDiaPago
    {
        public string Fecha { get; set; }
        public string Litros { get; set; }
        public string Valor { get; set; }

        /// <summary>
        /// Collapsed when Litros is null or "", so a day with no litres value hides that field.
        /// </summary>
        public Visibility LitrosVisible
        {
            get
            {
                if (!String.IsNullOrEmpty(Litros))
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }
    }

    public class ResultadoCalculoPago
    {
        public decimal Total { get; set; }
        public List<DetalleDiaPago> Dias { get; set; }
    }

}
