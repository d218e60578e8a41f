/*
 * Records the litres collected from one supplier on one day, either as a new entry or by editing
 * an entry passed in. On load, it builds a fresh Recoleccion from ProveedorActual and
 * DiaRecoleccion when RecoleccionActual is null; otherwise it fills the fields through SetObjeto.
 * Saving reads the form into the object with GetObjeto and sends it to the business service on a
 * worker thread. On success it closes the hosting window with the saved entry, and cancelling
 * closes it with null.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MilkRoadModel;
using AlveRen.Extensions;
using AlveRen.WPF;
using AlveRen.Sql;
using System.Text.RegularExpressions;

namespace MilkRoadDesktop.Vistas
{
    /// <summary>
    /// Interaction logic for frmRecoleccionReg.xaml
    /// </summary>
    public partial class frmRecoleccionReg : UserControl
    {
        public const int ModalAncho = 280;
        public const int ModalAlto = 500;
        /// <summary>
        /// Set this before the control loads to edit an entry. When it is null, ProveedorActual and
        /// DiaRecoleccion must both be set, because Loaded reads their members.
        /// </summary>
        public Recoleccion RecoleccionActual { get; set; }        
        public Dia DiaRecoleccion { get; set; }
        public Proveedor ProveedorActual { get; set; }
        public frmRecoleccionReg()
        {
            InitializeComponent();
        }
        #region "Funciones Para Reutilizar el UserControl en otros WPF"
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (RecoleccionActual == null)
            {
                RecoleccionActual = new Recoleccion();                
                lbProveedor.Text = ProveedorActual.NombreCompletoAlias;
                // Shows the capitalized weekday name followed by the date in dd/MM/yyyy within
                // parentheses.
                lbFechaRecoleccion.Text = DiaRecoleccion.Fecha.ToString("dddd").Capitalize() + " (" + DiaRecoleccion.Fecha.ToString("dd/MM/yyyy") + ")";
            }
            else
            {
                SetObjeto(RecoleccionActual);
            }
            txbCantidadLitros.Focus();
            #region "Revision Permiso de Edicion"
            // The warning stays visible for every role except the exact, case-sensitive string
            // "ADMINISTRADOR".
            if (Sesion.UsuarioActual.Rol == "ADMINISTRADOR")
            {
                lbAdvertencia.Visibility = Visibility.Collapsed;
            }
            #endregion            
        }

        public Recoleccion GetObjeto()
        {
            try
            {
                // Empty or unparsable text shows a message and gives null, so nothing is saved and
                // a loaded entry keeps its litres.
                RecoleccionActual.CantidadLitros = Convert.ToDecimal(txbCantidadLitros.Text.Replace(',', '.').Trim());
            }
            catch
            {
                AlveRen.WPF.Mensaje.Show("La cantidad de litros debe ser un numero", "Datos Inválidos");
                return null;
            }
            // Every save marks the entry confirmed and stamps the current user, their entity and
            // the current time, overwriting these values on a loaded entry.
            RecoleccionActual.Estado = "CONFIRMADO";
            RecoleccionActual.Responsable = Sesion.UsuarioActual;
            RecoleccionActual.Entidad = Sesion.UsuarioActual.Entidad;
            RecoleccionActual.Fecha = DateTime.Now;
            // A year before 1991 counts as an unset date, such as a default DateTime with year 1.
            // Only such entries take the day's date, so loaded entries keep their own.
            if (RecoleccionActual.FechaRecoleccion.Year < 1991)
            {
                RecoleccionActual.FechaRecoleccion = DiaRecoleccion.Fecha;
            }
            if (RecoleccionActual.Proveedor == null)
            {
                RecoleccionActual.Proveedor = ProveedorActual;
            }
            return RecoleccionActual;
        }

        public void SetObjeto(Recoleccion objeto)
        {
            RecoleccionActual = objeto;
            lbFechaRecoleccion.Text = RecoleccionActual.FechaRecoleccion.ToString("dddd").Capitalize() + " (" + RecoleccionActual.FechaRecoleccion.ToString("dd/MM/yyyy") + ")";
            lbProveedor.Text = RecoleccionActual.Proveedor.NombreCompletoAlias;
            // Writes the litres with a dot so that later keystrokes pass the input filter.
            txbCantidadLitros.Text = RecoleccionActual.CantidadLitros.ToString().Replace(',', '.');
        }
        #endregion

        #region "Eventos de Formulario"
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            Wind.Close(null, this);
        }

        private async void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // GetObjeto has already shown the reason when it returns null.
            if (GetObjeto() == null) return;
            Comando Comando = new Comando(null);
            Loading.SetCargando(this, "Guardando...");
            Comando = await Task.Run(() => MilkRoadModel.BusinessService.Guardar(RecoleccionActual));
            Loading.RemoveCargando(this);
            // For any other response type the form stays open and shows nothing.
            switch (Comando.TipoRespuesta)
            {
                case TipoRespuesta.Exito:
                    AlveRen.WPF.Mensaje.Show("Datos Guardados.");
                    Wind.Close(this.RecoleccionActual, this);
                    break;
                case TipoRespuesta.ErrorInterno:
                    AlveRen.WPF.Mensaje.Show(Comando.Error, "Error Interno");
                    break;
                case TipoRespuesta.DatosInvalidos:
                    AlveRen.WPF.Mensaje.Show(Comando.Error, "Datos Inválidos");
                    break;
                default:
                    break;
            }
            
        }
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex r = new Regex(@"^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            // The candidate text is the current text with the typed characters inserted at the
            // caret. For example, "12.5" and ".5" pass, while "1.2.3" or a letter is rejected.
            e.Handled = !r.IsMatch((sender as TextBox).Text.Insert((sender as TextBox).SelectionStart, e.Text));
        }
        #endregion
    }
}
