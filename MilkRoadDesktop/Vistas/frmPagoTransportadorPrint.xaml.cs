using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MilkRoadDesktop.Vistas
{
	/// <summary>
	/// Lógica de interacción para frmPagoTransportadorPrint.xaml
	/// </summary>
	public partial class frmPagoTransportadorPrint : UserControl
	{
		/// <summary>
		/// Fixed size for the host window that shows this dialog.
		/// </summary>
		public const int ModalAncho = 900;
		public const int ModalAlto = 700;

		public MilkRoadModel.PagoTransportador PagoActual { get; set; }
        public frmPagoTransportadorPrint()
		{
			InitializeComponent();
		}

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// PagoActual must be set before Loaded fires; changing it afterwards does not rebuild
			// either copy.
			pnlOriginal.Content = new frmPagoTransportadorFormat { PagoActual = PagoActual, EsOriginal = true };
			pnlCopia.Content = new frmPagoTransportadorFormat { PagoActual = PagoActual, EsOriginal = false };
			// Background priority prints both copies after their layout and render; if the user
			// cancels, the comprobante stays on screen.
			Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(() =>
			{
				PrintDialog printDlg = new PrintDialog();
				printDlg.PrintTicket.PageOrientation = System.Printing.PageOrientation.Landscape;
				if (printDlg.ShowDialog() == true)
					printDlg.PrintVisual(pnlImpresion, "Comprobante - " + PagoActual.NombrePago);
			}));
		}
    }
}
