/*
 * Lets the user pick one carrier from a caller-supplied list of Usuario in a combo box. The caller
 * sets Transportadores and, optionally, TransportadorSeleccionado before the control loads.
 * Accepting passes the chosen Usuario to Wind.Close, and cancelling passes null.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AlveRen.WPF;
using MilkRoadModel;

namespace MilkRoadDesktop.Vistas
{
    public partial class frmSeleccionTransportador : UserControl
    {
        public const int ModalAncho = 200;
        public const int ModalAlto = 350;
        public List<Usuario> Transportadores { get; set; }
        public Usuario TransportadorSeleccionado { get; set; }

        public frmSeleccionTransportador()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both properties are read only here, so they must be set before Loaded fires to affect
        /// the list and preselection.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            cbxTransportador.ItemsSource = Transportadores;

            if (TransportadorSeleccionado != null)
            {
                cbxTransportador.SelectedValue = TransportadorSeleccionado.Id;
            }
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            Wind.Close(null, this);
        }

        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            // An empty selection fails the type pattern, so Accept shows a message and returns
            // without closing.
            if (!(cbxTransportador.SelectedItem is Usuario usuarioSeleccionado))
            {
                Mensaje.Show("Seleccione un transportador.", "Datos Inválidos");
                return;
            }

            Wind.Close(usuarioSeleccionado, this);
        }
    }
}
