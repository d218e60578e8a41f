/*
 * Creates or renames a route in a modal view. Loading either starts a new Ruta or shows the one
 * the caller set. GetObjeto copies the name into that Ruta and attaches the signed-in user's
 * entity. Saving runs BusinessService.Guardar in the background and, on success, closes the modal
 * and returns the route.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MilkRoadModel;
using AlveRen.Extensions;
using AlveRen.Sql;
using AlveRen.WPF;

namespace MilkRoadDesktop.Vistas
{
    public partial class frmRutaReg : UserControl
    {
        public const int ModalAncho = 250;
        public const int ModalAlto = 300;

        public Ruta RutaActual { get; set; }

        public frmRutaReg()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A null RutaActual means creation; otherwise its current name is placed in the text
            // box.
            if (RutaActual == null)
                RutaActual = new();
            else
                SetObjeto(RutaActual);
        }

        public Ruta GetObjeto()
        {
            // The typed name goes through Operadores.ToTextDatabase and then Capitalize before it
            // is stored.
            RutaActual.Nombre = Operadores.ToTextDatabase(txbNombre.Text).Capitalize();
            // The entity always comes from the session, replacing any entity an edited route
            // already had.
            RutaActual.Entidad = Sesion.UsuarioActual.Entidad;
           
            return RutaActual;
        }

        public void SetObjeto(Ruta objeto)
        {
            RutaActual = objeto;

            txbNombre.Text = RutaActual.Nombre;
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            Wind.Close(null, this);
        }

        private async void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            RutaActual = GetObjeto();

            Comando respuesta = new();

            Loading.SetCargando(this, "Guardando...");
            // The save runs on a worker thread, so the UI stays responsive while the overlay is
            // shown.
            respuesta = await Task.Run(() => { return BusinessService.Guardar(RutaActual); });
            Loading.RemoveCargando(this);

            // Only Exito closes the modal; both error types keep it open so the user can correct
            // the name.
            switch (respuesta.TipoRespuesta)
            {
                case TipoRespuesta.Exito:
                    Mensaje.Show("Datos Guardados.");
                    Wind.Close(RutaActual, this);
                    break;
                case TipoRespuesta.ErrorInterno:
                    Mensaje.Show(respuesta.Error, "Error Interno");
                    break;
                case TipoRespuesta.DatosInvalidos:
                    Mensaje.Show(respuesta.Error, "Datos Inválidos");
                    break;
            }
        }
    }
}
