/*
 * Shows the list of carriers, which is loaded through Consultas.GetTransportadores on a background
 * task and then filtered in memory by the words typed in the filter box. Typing is debounced with
 * a timestamp, so the filter runs only after 300 ms without a new key. Creating or editing opens
 * frmTransportadorReg, and the full list is queried again only when that dialog call returns
 * non-null.
 */
using AlveRen.WPF;
using MilkRoadDesktop.Servicios;
using MilkRoadModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MilkRoadDesktop.Vistas
{
    public partial class frmTransportadorMain : UserControl
    {
        /// <summary>
        /// This holds the time of the most recent key press in the filter box and is read by the
        /// debounce check.
        /// </summary>
        private DateTime ultimaescritura;
        public List<Usuario> ListaObjetos = new List<Usuario>();

        public frmTransportadorMain()
        {
            InitializeComponent();
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Progreso.Visibility = Visibility.Collapsed;
            await ConsultarObjetos();
        }

        private async Task ConsultarObjetos()
        {
            Progreso.Visibility = Visibility.Visible;
            // The query runs on a thread-pool thread, and the await resumes on the UI thread
            // before the controls are touched.
            ListaObjetos = await Task.Run(() => Consultas.GetTransportadores());
            Progreso.Visibility = Visibility.Collapsed;
            // The current filter text is applied again to the freshly loaded list.
            FiltrarLista();
        }

        private void FiltrarLista()
        {
            List<Usuario> listafiltro;
            if (String.IsNullOrWhiteSpace(txbFiltro.Text))
            {
                listafiltro = ListaObjetos;
            }
            else
            {
                // Words are combined with AND: each one must appear, lowercased, in the Nombre or
                // the Login. For example, "ana 12" keeps only users where both "ana" and "12"
                // match one of those fields.
                string[] palabrasFiltro = txbFiltro.Text.Trim().Replace("  ", " ").Split(' ');
                listafiltro = ListaObjetos;
                foreach (string p in palabrasFiltro)
                {
                    string palabra = p.ToLower();
                    listafiltro = listafiltro.Where(o =>
                        (o.Nombre?.ToLower().Contains(palabra) ?? false) ||
                        (o.Login?.ToLower().Contains(palabra) ?? false)
                    ).ToList();
                }
            }
            lbCant.Text = "Cant. Transportadores: " + listafiltro.Count;
            lstObjetos.ItemsSource = listafiltro;
        }

        private void BtnLimpiarFiltros_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the box filters immediately instead of waiting for the debounce.
            txbFiltro.Text = null;
            FiltrarLista();
        }

        private async void TxbFiltro_KeyUp(object sender, KeyEventArgs e)
        {
            // A key press at 0 ms and another at 200 ms: the first wakes at about 300 ms and sees
            // only 100 ms elapsed, so it skips; the second wakes at about 500 ms and filters.
            ultimaescritura = DateTime.Now;
            await Task.Run(() =>
            {
                Thread.Sleep(300);
            });
            if ((DateTime.Now - ultimaescritura).TotalMilliseconds > 300)
            {
                FiltrarLista();
            }
        }

        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag carries the Usuario of its list item.
            Usuario transportador = (Usuario)((Button)sender).Tag;
            GestionarObjeto(transportador);
        }

        private void ItmLista_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Usuario transportador = (Usuario)((MaterialDesignThemes.Wpf.Card)sender).Tag;
            GestionarObjeto(transportador);
        }

        private async void GestionarObjeto(Usuario transportador)
        {
            frmTransportadorReg frm = new frmTransportadorReg
            {
                TransportadorActual = transportador
            };
            var resultado = Wind.Mostrar(frm, "Editar Transportador: " + transportador.Nombre, this, 500, 600, false, false, false);
            if (resultado != null) await ConsultarObjetos();
        }

        private async void BtnCrear_Click(object sender, RoutedEventArgs e)
        {
            // A form without TransportadorActual is used for creation.
            var resultado = Wind.Mostrar(new frmTransportadorReg(), "Nuevo Transportador", this, 500, 600, false, false, false);
            if (resultado != null) await ConsultarObjetos();
        }
    }
}
