/*
 * Shows one payment receipt twice for printing: the panel named original and the panel named copy
 * each host their own frmReciboPagoFormat view of the same ReciboPago, differing only in the
 * second constructor argument.
 */
using AlveRen.WPF;
using MilkRoadModel;
using System.Windows;
using System.Windows.Controls;

namespace MilkRoadDesktop.Vistas
{
    /// <summary>
    /// Lógica de interacción para frmReciboPagoPrint.xaml
    /// </summary>
    public partial class frmReciboPagoPrint : UserControl
    {
        public const int ModalAncho = 800;
        public const int ModalAlto = 1100;
        public frmReciboPagoPrint(ReciboPago reciboPago)
        {
            InitializeComponent();
            pnlOriginal.Content = new frmReciboPagoFormat(reciboPago, true, false);
            pnlCopia.Content = new frmReciboPagoFormat(reciboPago, false, false);
        }
    }
}
