using System;
using System.Threading.Tasks;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;

using MilkRoadModel;
using AlveRen.WPF;

namespace MilkRoadDesktop.Vistas
{
    /// <summary>
    /// Interaction logic for frmReciboPagoInfo.xaml
    /// </summary>
    public partial class frmReciboPagoInfo : UserControl
    {

        /// <summary>
        /// Recibo de pago
        /// </summary>
        public ReciboPago ReciboPagoActual { get; set; }

        /// <summary>
        /// Proveedor del recibo de pago
        /// </summary>
        public Proveedor ProveedorActual { get; set; }

        /// <summary>
        /// Periodo
        /// </summary>
        public Periodo PeriodoActual { get; set; }


        /// <summary>
        /// Constructor
        /// </summary>
        public frmReciboPagoInfo()
        {
            InitializeComponent();
            // Hidden rather than Collapsed, so the button keeps its row space. It only becomes
            // visible when this control fetches the receipt itself and the price type is "RUTA".
            btnValorLitroRuta.Visibility = Visibility.Hidden;
        }



        /// <summary>
        /// Evento lanzado al cargar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // This skips the data fetch inside the XAML designer.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                await CargarReciboPago();
            }
        }


        /// <summary>
        /// Carga el recibo de pago
        /// </summary>
        /// <returns></returns>
        private async Task<bool> CargarReciboPago()
        {
            //Si no se ha pasado el parámetro del recibo de pago
            if (ReciboPagoActual==null)
            {
                Loading.SetCargando(this);
                // The fetch runs off the UI thread. The await resumes on the UI thread, so the
                // labels and button below can be set directly.
                ReciboPagoActual = await Task.Run(() =>
                {
                    return ReciboPago.GetReciboPagoTemporal(ProveedorActual, PeriodoActual, 0);
                });

                // A receipt passed in by the caller skips this block, so its button stays hidden.
                if (ReciboPagoActual.TipoDefinicionValorLitro == "RUTA")
                {
                    btnValorLitroRuta.Visibility = Visibility.Visible;
                }

                Loading.RemoveCargando(this);
            }

            //RECARGAR EN CUALQUIER EVENTO
            lbEstado.Text = ReciboPagoActual.Estado;
            lbNombreRecibo.Text = ReciboPagoActual.NombreRecibo;
            lbNombrePeriodo.Text = ReciboPagoActual.NombrePeriodo;
            lbProveedor.Text = ReciboPagoActual.Proveedor.NombreCompletoAlias;

            // A zero price means the route has no price yet, so a message is shown instead of
            // $0.00.
            if (ReciboPagoActual.ValorLitro == 0)
            {
                lbValorLitro.Text = "No se ha definido valor para la RUTA";
            }
            else
            {
                // For example, 1234.5 with type RUTA gives "$1,234.50 (RUTA)". The separators
                // follow the current culture.
                lbValorLitro.Text = ReciboPagoActual.ValorLitro.ToString("$#,##0.00")
                    + " ("+ ReciboPagoActual.TipoDefinicionValorLitro + ")";
            }

            lbCantidadLitros.Text = ReciboPagoActual.CantidadLitros.ToString();
            lbValorLitros.Text = ReciboPagoActual.ValorLitrosTotal.ToString("$#,##0.00");
            lbValorFNG.Text = ReciboPagoActual.ValorFNG.ToString("$#,##0.00");
            lbValorRetencion.Text = ReciboPagoActual.ValorRetencion.ToString("$#,##0.00");
            lbValorTotal.Text = ReciboPagoActual.ValorTotal.ToString("$#,##0.00");


            return true;
        }

        /// <summary>
        /// Evento click del botón de cambiar valor por litro
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void BtnValorLitroRuta_Click(object sender, RoutedEventArgs e)
        {
            frmValorLitroReg frm = new frmValorLitroReg()
            {
                RutaActual = ProveedorActual.Ruta
            };

            object retorno = Wind.Mostrar(frm, "Establecer precio a Ruta", this, 250, 300, false, false, false);
            // Only a non-null result reloads. Clearing the receipt makes CargarReciboPago fetch it
            // again instead of only redrawing the old values.
            if (retorno != null)
            {
                //Eliminar el valor actual 
                ReciboPagoActual = null;
                await CargarReciboPago();
            }
            
        }
    }
}
