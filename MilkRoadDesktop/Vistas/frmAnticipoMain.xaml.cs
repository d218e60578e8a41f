/*
 * Shows a grid of Anticipo records filtered by the type and state combo boxes, and lets the user
 * create one, view one read-only or cancel an ACTIVO one. Every path that changes the data (first
 * load, a filter change, a successful creation or cancellation) ends in CargarAnticipos. That
 * method builds a filter string, runs four queries off the UI thread, then fills in each record's
 * pending-installment count and beneficiary name before binding the grid. The fields _isLoaded and
 * filtroActual keep early or overlapping loads from reaching the grid.
 */
using AlveRen.Sql;
using AlveRen.WPF;
using MilkRoadDesktop.Servicios;
using MilkRoadModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MilkRoadDesktop.Vistas
{
    public partial class frmAnticipoMain : UserControl
    {
        private List<Anticipo> ListaAnticipos = new List<Anticipo>();
        /// <summary>
        /// Stays false until the first load ends, so selection changes raised before then do not
        /// start extra queries.
        /// </summary>
        private bool _isLoaded = false;
        /// <summary>
        /// Holds the filter of the most recently started load.
        /// </summary>
        private string filtroActual;

        public frmAnticipoMain()
        {
            InitializeComponent();
            // The combo boxes start on fixed entries, and their Tags become the first filter.
            cbxTipo.SelectedIndex = 0;
            cbxEstado.SelectedIndex = 1;
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Loading.SetCargando(this, "Cargando...");
            await CargarAnticipos();
            Loading.RemoveCargando(this);
            // Set only after the first load, so combo changes during that load do not run a second
            // one.
            _isLoaded = true;
        }

        private async void Cbx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_isLoaded) return;
            await CargarAnticipos();
        }

        private async Task CargarAnticipos()
        {
            // A missing item or Tag gives an empty value, which leaves that condition out of the
            // filter.
            string tipo = (cbxTipo.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
            string estado = (cbxEstado.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";

            // With tipo "PROVEEDOR" and estado "ACTIVO" the result is "(Tipo = 'PROVEEDOR') AND
            // (Estado = 'ACTIVO')"; with both empty an empty string is passed.
            string filtro = "";
            if (!string.IsNullOrWhiteSpace(tipo))
                filtro += "(Tipo = '" + tipo + "')";
            if (!string.IsNullOrWhiteSpace(estado))
                filtro += (string.IsNullOrWhiteSpace(filtro) ? "" : " AND ") + "(Estado = '" + estado + "')";

            // Written before the awaits so that a later call overwrites it; two loads with the
            // same filter both pass the check below.
            filtroActual = filtro;
            var anticipos = await Task.Run(() => Consultas.GetAnticipos(filtro));

            // Obtener cuotas pendientes
            var todosDetalles = await Task.Run(() => Consultas.GetCuotasPendientesEntidad());

            // Cargar nombres de beneficiario
            var proveedores = await Task.Run(() => Consultas.GetProveedores(null));
            var transportadores = await Task.Run(() => Consultas.GetTransportadores());

            // A load whose filters changed while it ran is dropped; the newer load fills the grid.
            if (filtro != filtroActual) return;
            ListaAnticipos = anticipos;
            foreach (var a in ListaAnticipos)
            {
                // Counts the pending details whose Anticipo Id equals this record's Id; a detail
                // with no Anticipo is never counted.
                a.CuotasPendientes = todosDetalles.Count(d => d.Anticipo?.Id == a.Id);

                // Valor is matched as text against the beneficiary's Id, and any Tipo other than
                // "PROVEEDOR" is looked up among transportadores.
                if (a.Tipo == "PROVEEDOR")
                {
                    var proveedor = proveedores.FirstOrDefault(p => p.Id == a.Valor.ToString());
                    // When no match is found, Valor 15 gives the label "Proveedor #15".
                    a.NombreBeneficiario = proveedor?.NombreCompleto ?? "Proveedor #" + a.Valor.ToString();
                }
                else
                {
                    var transportador = transportadores.FirstOrDefault(u => u.Id == a.Valor.ToString());
                    a.NombreBeneficiario = transportador?.Nombre ?? "Transportador #" + a.Valor.ToString();
                }
            }

            gridAnticipos.ItemsSource = ListaAnticipos;
        }

        private async void BtnNuevo_Click(object sender, RoutedEventArgs e)
        {
            // The list is reloaded only when the dialog returns a non-null result.
            var resultado = Wind.Mostrar(new frmAnticipoReg(), "Nuevo Anticipo", this, 600, 900);
            if (resultado != null)
            {
                await CargarAnticipos();
            }
        }

        private void BtnVerDetalle_Click(object sender, RoutedEventArgs e)
        {
            Anticipo anticipo = gridAnticipos.SelectedItem as Anticipo;

            if (anticipo == null)
            {
                Mensaje.Show("Seleccione un anticipo.", "Atención");
                return;
            }

            var frm = new frmAnticipoReg();
            frm.AnticipoActual = anticipo;
            frm.SoloLectura = true;
            Wind.Mostrar(frm, "Detalle Anticipo", this, 600, 900);
        }

        private async void BtnCancelarAnticipo_Click(object sender, RoutedEventArgs e)
        {
            Anticipo anticipo = gridAnticipos.SelectedItem as Anticipo;

            if (anticipo == null)
            {
                Mensaje.Show("Seleccione un anticipo.", "Atención");
                return;
            }

            // Only records in the ACTIVO state can move to CANCELADO.
            if (anticipo.Estado != "ACTIVO")
            {
                Mensaje.Show("Solo se pueden cancelar anticipos con estado ACTIVO.", "Atención");
                return;
            }

            if (Mensaje.Show("¿Está seguro que desea cancelar el anticipo seleccionado?", "Confirmación",
                MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                return;

            // The state is changed on the grid item itself, so the saved object carries the new
            // state.
            anticipo.Estado = "CANCELADO";

            Loading.SetCargando(this, "Cancelando...");
            var comando = await Task.Run(() => BusinessService.Guardar<Anticipo>(anticipo));
            Loading.RemoveCargando(this);
            // Sin guardar, el anticipo sigue ACTIVO.
            if (comando.TipoRespuesta != TipoRespuesta.Exito) anticipo.Estado = "ACTIVO";

            // A TipoRespuesta outside these three cases shows no message.
            switch (comando.TipoRespuesta)
            {
                case TipoRespuesta.Exito:
                    Mensaje.Show("Anticipo cancelado.");
                    await CargarAnticipos();
                    break;
                case TipoRespuesta.ErrorInterno:
                    Mensaje.Show(comando.Error, "Error Interno");
                    break;
                case TipoRespuesta.DatosInvalidos:
                    Mensaje.Show(comando.Error, "Datos Inválidos");
                    break;
            }
        }

        private void GridAnticipos_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Anticipo anticipo = gridAnticipos.SelectedItem as Anticipo;
            if (anticipo != null)
            {
                // Opens the same read-only detail form as BtnVerDetalle_Click.
                var frm = new frmAnticipoReg();
                frm.AnticipoActual = anticipo;
                frm.SoloLectura = true;
                Wind.Mostrar(frm, "Detalle Anticipo", this, 600, 900);
            }
        }
    }
}
