/*
 * Lets the user preview or print the payment receipt held in ReciboPagoActual, which both buttons
 * read and which must be set first. Preview opens a frmReciboPagoPrint window through Wind and
 * closes this control. Printing lays out a new frmReciboPagoPrint to the chosen printer's page and
 * prints it after a short pause.
 */
using AlveRen.WPF;
using Newtonsoft.Json;
using System;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MilkRoadDesktop.Vistas
{
    /// <summary>
    /// Lógica de interacción para ctrlPrintDialog.xaml
    /// </summary>
    public partial class ctrlPrintDialog : System.Windows.Controls.UserControl
    {
        public const int ModalAncho = 190;
        public const int ModalAlto = 450;
        public MilkRoadModel.ReciboPago ReciboPagoActual { get; set; }
        public ctrlPrintDialog() : base()
        {
            InitializeComponent();
        }
        private void BtnVistaPrevia_Click(object sender, RoutedEventArgs e)
        {
            Wind.Show(new frmReciboPagoPrint(ReciboPagoActual),
                    "Vista Previa Recibo: " + ReciboPagoActual.NombreRecibo, this, 800, 1100);
            // Closes this control as soon as the preview window is opened.
            Wind.Close(null, this);

        }
        private async void BtnImprimir_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.PrintDialog printDlg = new System.Windows.Controls.PrintDialog();
            // Landscape is set before the dialog opens, so it is the default the user sees.
            printDlg.PrintTicket.PageOrientation = System.Printing.PageOrientation.Landscape;
            if (printDlg.ShowDialog() == true)
            {
                var visual = new frmReciboPagoPrint(ReciboPagoActual);
                // The visual is never shown on screen, so Measure and Arrange give it a size and
                // layout before printing.
                var pageSize = new System.Windows.Size(printDlg.PrintableAreaWidth, printDlg.PrintableAreaHeight);
                visual.Measure(pageSize);
                visual.Arrange(new Rect(new Point(0, 0), pageSize));
                // The half-second wait runs on a pool thread so the UI thread stays free.
                await Task.Run(() =>
                {
                    System.Threading.Thread.Sleep(500);
                });
                // Background priority lets pending higher-priority dispatcher work, such as
                // rendering, run before printing.
                await System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    printDlg.PrintVisual(visual, "Recibo - " + ReciboPagoActual.NombreRecibo);
                }));
            }
            // Runs whether the user printed or cancelled.
            Wind.Close(null, this);
        }

    }
}
