/*
 * Registers a new price per litre for one route. Every load starts a fresh ValorLitro, so this
 * view only creates values and never edits them. Dates come from TimeHelper.GetServerDateTime
 * instead of the local clock. Saving follows the same pattern as the other forms: a background
 * BusinessService.Guardar call, a message, and closing with the value on success.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MilkRoadModel;
using AlveRen.Extensions;
using AlveRen.Sql;
using AlveRen.WPF;

namespace MilkRoadDesktop.Vistas
{
    public partial class frmValorLitroReg : UserControl
    {
        public const int ModalAncho = 250;
        public const int ModalAlto = 300;

        public ValorLitro ValorLitroActual { get; set; }
        public Ruta RutaActual { get; set; }

        public frmValorLitroReg()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Any ValorLitroActual the caller set before loading is discarded here.
            ValorLitroActual = new();
            // RutaActual must be set before load, because its Nombre is read without a null check.
            lbRuta.Text = RutaActual.Nombre;
            lbFecha.Text = TimeHelper.GetServerDateTime().ToString("dd/MM/yyyy");
        }

        public ValorLitro GetObjeto()
        {
            try
            {
                ValorLitroActual.Valor = Convert.ToDecimal(txbValorLitro.Text.Replace(',', '.').Trim());
            }
            catch
            {
                // Text that cannot be converted becomes 0 without any message, unlike the
                // production form, and it is still saved.
                ValorLitroActual.Valor = 0;
            }
            // The date is read from the server again at save time, so it can differ from the date
            // shown at load.
            ValorLitroActual.Fecha = TimeHelper.GetServerDateTime();
            // The route is always assigned from RutaActual on each call.
            ValorLitroActual.Ruta = RutaActual;

            return ValorLitroActual;
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            Wind.Close(null, this);
        }

        private async void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            ValorLitroActual = GetObjeto();

            Comando respuesta = new();

            Loading.SetCargando(this, "Guardando...");
            respuesta = await Task.Run(() => { return BusinessService.Guardar(ValorLitroActual); });
            Loading.RemoveCargando(this);

            // Only Exito closes the modal and returns the value; error responses keep it open.
            switch (respuesta.TipoRespuesta)
            {
                case TipoRespuesta.Exito:
                    Mensaje.Show("Datos Guardados.");
                    Wind.Close(ValorLitroActual, this);
                    break;
                case TipoRespuesta.ErrorInterno:
                    Mensaje.Show(respuesta.Error, "Error Interno");
                    break;
                case TipoRespuesta.DatosInvalidos:
                    Mensaje.Show(respuesta.Error, "Datos Inválidos");
                    break;
            }
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The same numeric filter as the production form: a leading dot followed by digits, or
            // digits with at most one dot.
            var regex = new System.Text.RegularExpressions.Regex(@"^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");

            e.Handled = !regex.IsMatch((sender as TextBox).Text.Insert((sender as TextBox).SelectionStart, e.Text));
        }
    }
}
