/*
 * Records how many litres a route produced on one day, either as a new record or by editing one
 * the caller passes in. On load, a missing RutaProduccionActual is replaced by a new one and
 * labelled from RutaActual and DiaActual; an existing one is shown through SetObjeto. Saving reads
 * the form through GetObjeto, runs BusinessService.Guardar in the background behind a loading
 * overlay, then reports the outcome. Success closes the view and returns the record; cancel closes
 * it with null.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using AlveRen.Extensions;
using AlveRen.Sql;
using AlveRen.WPF;
using MilkRoadModel;

namespace MilkRoadDesktop.Vistas;

public partial class frmRutaProduccionReg : UserControl
{
    public RutaProduccion RutaProduccionActual { get; set; }
    public Ruta RutaActual { get; set; }
    public Dia DiaActual { get; set; }

    public frmRutaProduccionReg()
    {
        InitializeComponent();
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // When no record is given, RutaActual and DiaActual must already be set, because their
        // Nombre and Fecha are read here without a null check.
        if (RutaProduccionActual == null)
        {
            RutaProduccionActual = new();
            lbRuta.Text = RutaActual.Nombre;
            // The label reads as the capitalized weekday name followed by the date in dd/MM/yyyy
            // inside parentheses.
            lbFecha.Text = DiaActual.Fecha.ToString("dddd").Capitalize() + " (" + DiaActual.Fecha.ToString("dd/MM/yyyy") + ")";
        }
        else
            SetObjeto(RutaProduccionActual);

        txbCantidadLitros.Focus();
    }

    public RutaProduccion GetObjeto()
    {
        try
        {
            // Commas are turned into dots and spaces are trimmed before the conversion.
            RutaProduccionActual.CantidadLitros = Convert.ToDecimal(txbCantidadLitros.Text.Replace(',', '.').Trim());
        }
        catch
        {
            // A failed conversion shows a message, but the amount becomes 0 and GetObjeto still
            // returns the record, so btnGuardar_Click goes on to save it.
            Mensaje.Show("La cantidad de litros debe ser un numero", "Datos Inválidos");
            RutaProduccionActual.CantidadLitros = 0;
        }
        // The responsible user and the timestamp are overwritten on every call, including when an
        // existing record is edited.
        RutaProduccionActual.Responsable = Sesion.UsuarioActual;
        RutaProduccionActual.Fecha = DateTime.Now;
        // An unset DateTime has year 1, so a new record takes the day's date here, while an edited
        // record keeps its own production date.
        if (RutaProduccionActual.FechaProduccion.Year < 1991)
            RutaProduccionActual.FechaProduccion = DiaActual.Fecha;
        if (RutaProduccionActual.Ruta == null)
            RutaProduccionActual.Ruta = RutaActual;
        return RutaProduccionActual;
    }

    public void SetObjeto(RutaProduccion objeto)
    {
        RutaProduccionActual = objeto;

        // SetObjeto expects objeto.Ruta to be non-null.
        lbFecha.Text = RutaProduccionActual.FechaProduccion.ToString("dddd").Capitalize() + " (" + RutaProduccionActual.FechaProduccion.ToString("dd/MM/yyyy") + ")";
        lbRuta.Text = RutaProduccionActual.Ruta.Nombre;
        // The decimal is shown with a dot instead of a comma so that the text passes the input
        // filter below.
        txbCantidadLitros.Text = RutaProduccionActual.CantidadLitros.ToString().Replace(',', '.');
    }

    private void btnCancelar_Click(object sender, RoutedEventArgs e)
    {
        Wind.Close(null, this);
    }

    private async void btnGuardar_Click(object sender, RoutedEventArgs e)
    {
        RutaProduccionActual = GetObjeto();

        Comando respuesta = new();

        Loading.SetCargando(this, "Guardando...");
        // Guardar runs off the UI thread, and the overlay is removed once the await returns to the
        // UI.
        respuesta = await Task.Run(() => { return BusinessService.Guardar(RutaProduccionActual); });
        Loading.RemoveCargando(this);

        // Any response type without a case here shows nothing and leaves the form open.
        switch (respuesta.TipoRespuesta)
        {
            case TipoRespuesta.Exito:
                Mensaje.Show("Datos Guardados.");
                Wind.Close(RutaProduccionActual, this);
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
        // The filter accepts a dot followed by digits, or digits containing at most one dot:
        // "12.5" and "." pass, while "1.2.3" and "a" are rejected.
        var regex = new System.Text.RegularExpressions.Regex(@"^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");

        // The check runs on the text as it would look with the typed characters inserted at the
        // caret, and setting Handled blocks that input.
        e.Handled = !regex.IsMatch((sender as TextBox).Text.Insert((sender as TextBox).SelectionStart, e.Text));
    }
}
