/*
 * Edits system parameters: a retention threshold, four percentage rates and five receipt header
 * and footer lines. On load, parameters are fetched on a background task into static Parametro
 * values, which SetObjeto then copies into the text boxes. Saving goes the other way: GetObjeto
 * turns the boxes into coded Parametro records stamped with the user's entity and server time, a
 * background call stores them, and the response decides whether the view closes.
 */
using AlveRen.Sql;
using AlveRen.WPF;
using MilkRoadModel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MilkRoadDesktop.Vistas
{
    public partial class frmParametroReg : UserControl
    {
        /// <summary>
        /// Holds the last list built by GetObjeto; the save handler stores it and, on success,
        /// hands it to Wind.Close as the view's result.
        /// </summary>
        private List<Parametro> ListaParametrosActual { get; set; }

        public frmParametroReg()
        {
            InitializeComponent();
        }

        public const int ModalAncho = 500;
        public const int ModalAlto = 400;

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Loading.SetCargando(this, "Cargando...");
            // CargarParametros must finish before SetObjeto runs, because SetObjeto reads the
            // static Parametro values it fills; running it on a task keeps the UI responsive while
            // the overlay shows.
            await Task.Run(() =>
            {
                Parametro.CargarParametros();
            });

            var Fecha = TimeHelper.GetServerDateTime();
            lbAño.Text = Fecha.Year.ToString();

            Loading.RemoveCargando(this);
            SetObjeto();
        }

        private void SetObjeto()
        {
            txbUmbralRetencion.Text = Parametro.ValorUmbralRetencionActual.ToString();
            txbPorcentajeRetencion.Text = Parametro.PorcentajeRetencion.ToString();
            txbPorcentajeFNG.Text = Parametro.PorcentajeFNG.ToString();
            txbPorRetFuente.Text = Parametro.PorcentajeRetFuente.ToString();
            txbPorReteica.Text = Parametro.PorcentajeReteica.ToString();
            txbHeaderL1.Text = Parametro.ReciboHeaderL1;
            txbHeaderL2.Text = Parametro.ReciboHeaderL2;
            txbHeaderL3.Text = Parametro.ReciboHeaderL3;
            txbFooterL1.Text = Parametro.ReciboFooterL1;
            txbFooterL2.Text = Parametro.ReciboFooterL2;
        }

        /// <summary>
        /// Builds one record per field, ten in all, each keyed by a fixed code.
        /// </summary>
        public List<Parametro> GetObjeto()
        {
            // The server time is read once, so every record gets the same timestamp.
            var Fecha = TimeHelper.GetServerDateTime();
            ListaParametrosActual = new List<Parametro>();

            decimal? UmbralRet = null;
            // If the text is empty or cannot be converted, the value stays empty and Verificar
            // rejects the save, so the stored value is kept. The same applies to the four rate
            // fields below.
            try { UmbralRet = Convert.ToDecimal(txbUmbralRetencion.Text.Replace(',', '.').Trim()); } catch { }
            ListaParametrosActual.Add(new Parametro { Codigo = "UMBRALRET", Valor = UmbralRet?.ToString() });

            decimal? PorRet = null;
            try { PorRet = Convert.ToDecimal(txbPorcentajeRetencion.Text.Replace(',', '.').Trim()); } catch { }
            ListaParametrosActual.Add(new Parametro { Codigo = "PORRET", Valor = PorRet?.ToString() });

            decimal? PorFNG = null;
            try { PorFNG = Convert.ToDecimal(txbPorcentajeFNG.Text.Replace(',', '.').Trim()); } catch { }
            ListaParametrosActual.Add(new Parametro { Codigo = "PORFNG", Valor = PorFNG?.ToString() });

            decimal? PorRetFuente = null;
            try { PorRetFuente = Convert.ToDecimal(txbPorRetFuente.Text.Replace(',', '.').Trim()); } catch { }
            ListaParametrosActual.Add(new Parametro { Codigo = "PORRETFUENTE", Valor = PorRetFuente?.ToString() });

            decimal? PorReteica = null;
            try { PorReteica = Convert.ToDecimal(txbPorReteica.Text.Replace(',', '.').Trim()); } catch { }
            ListaParametrosActual.Add(new Parametro { Codigo = "PORRETICA", Valor = PorReteica?.ToString() });

            // Text lines are only trimmed, so an empty box yields an empty value rather than null.
            ListaParametrosActual.Add(new Parametro { Codigo = "RECIBO_HEADER_L1", Valor = txbHeaderL1.Text.Trim() });
            ListaParametrosActual.Add(new Parametro { Codigo = "RECIBO_HEADER_L2", Valor = txbHeaderL2.Text.Trim() });
            ListaParametrosActual.Add(new Parametro { Codigo = "RECIBO_HEADER_L3", Valor = txbHeaderL3.Text.Trim() });
            ListaParametrosActual.Add(new Parametro { Codigo = "RECIBO_FOOTER_L1", Valor = txbFooterL1.Text.Trim() });
            ListaParametrosActual.Add(new Parametro { Codigo = "RECIBO_FOOTER_L2", Valor = txbFooterL2.Text.Trim() });

            foreach (var item in ListaParametrosActual)
            {
                item.Entidad = Sesion.UsuarioActual.Entidad;
                item.Fecha = Fecha;
            }

            return ListaParametrosActual;
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Closing with null tells the caller nothing was saved, unlike a successful save,
            // which returns the list.
            Wind.Close(null, this);
        }

        private async void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            ListaParametrosActual = GetObjeto();
            Comando cmd = new Comando(null);
            Loading.SetCargando(this, "Guardando...");
            // The save runs off the UI thread, and the overlay is removed before the response is
            // examined.
            cmd = await Task.Run(() => BusinessService.GuardarParametros(ListaParametrosActual));
            Loading.RemoveCargando(this);

            // Only success closes the view; error responses leave it open with the entries intact.
            // Any other response type shows nothing.
            switch (cmd.TipoRespuesta)
            {
                case TipoRespuesta.Exito:
                    Mensaje.Show("Datos Guardados.");
                    Wind.Close(ListaParametrosActual, this);
                    break;
                case TipoRespuesta.ErrorInterno:
                    Mensaje.Show(cmd.Error, "Error Interno");
                    break;
                case TipoRespuesta.DatosInvalidos:
                    Mensaje.Show(cmd.Error, "Datos Inválidos");
                    break;
            }
        }

        /// <summary>
        /// Tests the text as it would read after the keystroke is inserted at the caret, and blocks
        /// the keystroke if it fails. With "12" and the caret at the end, typing "." gives "12.",
        /// which matches; a second "." gives "12..", which does not, and a letter is rejected the
        /// same way.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex =
                new System.Text.RegularExpressions.Regex("^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            e.Handled = !regex.IsMatch((sender as TextBox).Text.Insert((sender as TextBox).SelectionStart, e.Text));
        }
    }
}
