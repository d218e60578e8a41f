/*
 * Changes the signed-in user's password. A chain of nested checks requires the current password to
 * be non-blank and valid for the session user, the new password to be non-blank, and the
 * confirmation to match, and each failed check shows its own message. When all pass, the session
 * user's password is replaced with the encrypted new value and that same user object is saved in
 * the background. On success the boxes are cleared and the session is closed, so the user has to
 * sign in again.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using AlveRen.Extensions;
using AlveRen.Sql;
using AlveRen.WPF;
using MilkRoadModel;

namespace MilkRoadDesktop.Vistas
{
    public partial class frmUsuarioOpciones : UserControl
    {
        public frmUsuarioOpciones()
        {
            InitializeComponent();
        }

        private async void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            var contraseñaActual = txbContraseñaActual.Password;
            var contraseñaNueva = txbContraseñaNueva.Password;
            var contraseñaConfirmada = txbContraseñaNueva2.Password;

            // A blank current password and a wrong one produce the same message.
            if (!string.IsNullOrWhiteSpace(contraseñaActual))
            {
                if (Sesion.UsuarioActual.ContraseñaValida(contraseñaActual))
                {
                    // Only the new password is tested for blankness; the confirmation is checked
                    // by the equality below.
                    if (!string.IsNullOrWhiteSpace(contraseñaNueva))
                    {
                        if (contraseñaNueva == contraseñaConfirmada)
                        {
                            // La anterior vuelve a la sesión si el guardado falla.
                            var contraseñaGuardada = Sesion.UsuarioActual.Contraseña;
                            // The encrypted value from Usuario.CifrarContraseña is stored, and it
                            // is placed on the session's own user object before the save finishes.
                            Sesion.UsuarioActual.Contraseña = Usuario.CifrarContraseña(contraseñaNueva);

                            Comando respuesta = new();

                            Loading.SetCargando(this, "Guardando...");
                            respuesta = await Task.Run(() => { return BusinessService.Guardar(Sesion.UsuarioActual); });
                            Loading.RemoveCargando(this);
                            // The restore runs before the switch, so every outcome other than
                            // Exito, including ones without a case, leaves the session with the
                            // old password.
                            if (respuesta.TipoRespuesta != TipoRespuesta.Exito) Sesion.UsuarioActual.Contraseña = contraseñaGuardada;

                            switch (respuesta.TipoRespuesta)
                            {
                                case TipoRespuesta.Exito:
                                    Mensaje.Show("Contraseña actualizada correctamente.\r\nAhora debe ingresar con su nueva contraseña.");

                                    txbContraseñaActual.Password = null;
                                    txbContraseñaNueva.Password = null;
                                    txbContraseñaNueva2.Password = null;

                                    // Closing the session comes last, after the password boxes are
                                    // cleared.
                                    Sesion.CerrarSesion();
                                    break;
                                case TipoRespuesta.ErrorInterno:
                                    Mensaje.Show(respuesta.Error, "Error Interno");
                                    break;
                                case TipoRespuesta.DatosInvalidos:
                                    Mensaje.Show(respuesta.Error, "Datos Inválidos");
                                    break;
                            }
                        }
                        else
                            Mensaje.Show("Las contraseñas no coinciden.", "Datos Inválidos");
                    }
                    else
                        Mensaje.Show("Las contraseña nueva es invalida.", "Datos Inválidos");
                }
                else
                    Mensaje.Show("Las contraseña actual es incorrecta.", "Datos Inválidos");
            }
            else
                Mensaje.Show("Las contraseña actual es incorrecta.", "Datos Inválidos");
        }
    }
}
