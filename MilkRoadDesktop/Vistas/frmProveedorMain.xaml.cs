/*
 * Shows suppliers in a list grouped by route, with a route combo box that re-queries the data and
 * a text box that filters the loaded results in memory. Loading fills the route combo box and runs
 * the first query. Each query stores its results in ListaObjetos and then calls FiltrarLista,
 * which applies the typed words and rebuilds the grouped, sorted view. The edit, save and create
 * actions open frmProveedorReg through Wind.Mostrar and query again when it returns a non-null
 * result.
 */
using AlveRen.WPF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using MilkRoadDesktop.Servicios;
using System.ComponentModel;
using MilkRoadModel;
using System.Threading.Tasks;
using System.Threading;

namespace MilkRoadDesktop.Vistas
{
    public partial class frmProveedorMain : UserControl
    {
        /// <summary>
        /// Time of the latest keystroke in the filter box, which the 300 ms debounce in
        /// TxbFiltro_KeyUp checks.
        /// </summary>
        DateTime ultimaescritura;
        /// <summary>
        /// Latest query result; FiltrarLista narrows it in memory without querying again.
        /// </summary>
        public List<Proveedor> ListaObjetos = new List<Proveedor>();
        public frmProveedorMain()
        {
            InitializeComponent();
            lstObjetos.Items.Clear();
        }

        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            Proveedor o = (Proveedor)((Button)sender).Tag;
            lstObjetos.SelectedIndex = -1;
            GestionarObjeto(o);
        }

        private void ItmLista_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            lstObjetos.SelectedIndex = -1;
        }


        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Routes are read off the UI thread; ItemsSource is set after the await, back on the
            // calling context.
            var rutas = await Task.Run(() => {
                return Consultas.GetRutas();
            });
            cbxRuta.ItemsSource = rutas;
            Progreso.Visibility = Visibility.Hidden;
            // No route is selected yet at this point, so the first query runs with an empty
            // filter.
            ConsultarObjetos();
        }

        private void BtnLimpiarFiltros_Click(object sender, RoutedEventArgs e)
        {
            cbxRuta.SelectedItem = null;
            txbFiltro.Text = null;
            ConsultarObjetos();
        }

        async private void ConsultarObjetos()
        {
            var filtro = "";
            if (cbxRuta.SelectedValue != null)
            {
                var idRuta = cbxRuta.SelectedValue.ToString();
                // filtro always starts empty here, so no " AND " is added; for a route value of 7
                // the result is "(Ruta = 7)".
                filtro += ((string.IsNullOrWhiteSpace(filtro) ? "" : " AND ") + @"(Ruta = " + idRuta + ")");
            }
            Progreso.Visibility = Visibility.Visible;
            // Replaces the cached list, so a text filter already typed is applied again to the new
            // data.
            ListaObjetos = await Task.Run(() => {
                return Consultas.GetProveedores(filtro);
            });
            Progreso.Visibility = Visibility.Hidden;
            FiltrarLista();
        }

        private void Cbx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ConsultarObjetos();
        }

        private async void TxbFiltro_KeyUp(object sender, KeyEventArgs e)
        {
            ultimaescritura = DateTime.Now;
            // Debounce: with keys at 0 ms and 100 ms, the first check at about 300 ms sees 200 ms
            // and skips; the second, at about 400 ms, sees just over 300 ms and filters.
            await Task.Run(() =>
            {
                Thread.Sleep(300);
            });
            if ((DateTime.Now - ultimaescritura).TotalMilliseconds > 300)
                FiltrarLista();
        }

        private void FiltrarLista()
        {
            var nuevaLista = new List<Proveedor>();
            if (string.IsNullOrWhiteSpace(txbFiltro.Text))
                nuevaLista = ListaObjetos;
            else
            {
                // A supplier must match every word, in its identification or full name and
                // ignoring case; for "ana 12" both "ana" and "12" must be found.
                string[] textos = txbFiltro.Text.Trim().Replace("  ", " ").Split(' ');
                nuevaLista = ListaObjetos;
                foreach (var t in textos)
                {
                    var palabra = t.ToLower();
                    nuevaLista = nuevaLista.Where(o => o.IdentificacionCompleta.ToLower().Contains(palabra) || o.NombreCompleto.ToLower().Contains(palabra)).ToList();
                }
            }

            lbCant.Text = "Cant. Proveedores: " + nuevaLista.Count();
            ICollectionView view = CollectionViewSource.GetDefaultView(nuevaLista);
            // With no text, nuevaLista is the same ListaObjetos instance, so its default view may
            // be reused; clearing first stops group and sort entries from piling up.
            view.GroupDescriptions.Clear();
            view.SortDescriptions.Clear();
            view.GroupDescriptions.Add(new PropertyGroupDescription("Ruta.Nombre"));
            view.SortDescriptions.Add(new SortDescription("Ruta.Nombre", ListSortDirection.Ascending));
            view.SortDescriptions.Add(new SortDescription("NombreCompleto", ListSortDirection.Ascending));
            lstObjetos.ItemsSource = view;
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            pnlPrincipal.IsRightDrawerOpen = false;
        }

        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            pnlPrincipal.IsRightDrawerOpen = false;
            // The supplier being edited is taken from the panel's Tag.
            Proveedor proveedor = (Proveedor)pnlCuenta.Tag;
            GestionarObjeto(proveedor);
        }

        private void GestionarObjeto(Proveedor proveedor)
        {
            frmProveedorReg form = new frmProveedorReg()
            {
                ProveedorActual = proveedor
            };
            var win = Wind.Mostrar(form, "Editar Proveedor '" + proveedor.Nombres + "'", this, 600, 500, false, false, false);
            // The list is reloaded only when Mostrar returns a non-null result.
            if (win != null)
            {
                ConsultarObjetos();
            }
        }

        private void BtnCrear_Click(object sender, RoutedEventArgs e)
        {
            frmProveedorReg form = new frmProveedorReg()
            {
                RutaActual = (Ruta)cbxRuta.SelectedItem
            };
            var win = Wind.Mostrar(form, "Crear Nuevo Proveedor", this, 600, 500, false, false, false);
            if (win != null)
            {
                ConsultarObjetos();
            }
        }
    }
}
