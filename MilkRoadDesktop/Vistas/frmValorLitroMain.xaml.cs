/*
 * Edits the per-litre value (ValorLitro) of each Ruta for one quincena Periodo. On load it fills
 * the route and period combo boxes, and each change to either selection calls CargarValores. That
 * method builds ListaValores with one row per route, or per every route when none is selected. A
 * row reuses the value stored for the period or starts from the route's newest earlier value, and
 * it is locked when the route has a GENERADO recibo in the period. The save button checks and
 * saves only the unlocked rows, and BtnValorARutas writes one typed value into all of them. The
 * estaCargando flag keeps loads from overlapping.
 */
using AlveRen.Sql;
using AlveRen.WPF;
using MilkRoadDesktop.Servicios;
using MilkRoadModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace MilkRoadDesktop.Vistas
{
    public partial class frmValorLitroMain : UserControl
    {
        public List<ValorLitro> ListaValores = new List<ValorLitro>();
        /// <summary>
        /// True while CargarValores is querying, so that selection changes during a load do not
        /// start a second one.
        /// </summary>
        private bool estaCargando = false;

        public frmValorLitroMain()
        {
            InitializeComponent();
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Loading.SetCargando(this, "Cargando...");

            var rutas = await Task.Run(() => Consultas.GetRutas());
            // Quincena periods of the current year; in January, element 0 of the previous year's
            // list is put at the front.
            var periodos = await Task.Run(() => Periodo.GetPeriodosPorAño(DateTime.Now.Year, TipoPeriodo.Quincena));

            if (DateTime.Now.Month == 1)
            {
                var periodosAñoAnterior = await Task.Run(() => Periodo.GetPeriodosPorAño(DateTime.Now.Year - 1, TipoPeriodo.Quincena));
                if (periodosAñoAnterior.Count > 0)
                {
                    periodos.Insert(0, periodosAñoAnterior[0]);
                }
            }

            Loading.RemoveCargando(this);

            cbxRuta.ItemsSource = rutas;
            cbxPeriodo.ItemsSource = periodos;
        }

        private async void CbxRuta_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            await CargarValores();
        }

        private async void CbxPeriodo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            await CargarValores();
        }

        private async Task<bool> CargarValores()
        {
            Ruta ruta = null;
            Periodo periodo = null;

            // A SelectedItem of another type throws on the cast and leaves the variable null; a
            // null SelectedItem casts to null without throwing.
            try { ruta = (Ruta)cbxRuta.SelectedItem; } catch { }
            try { periodo = (Periodo)cbxPeriodo.SelectedItem; } catch { }

            // Reset on every call; with no period selected the grid is bound to this empty list.
            ListaValores = new List<ValorLitro>();

            if (periodo != null)
            {
                // A selection change that arrives while a load is running does not start a second
                // load; the running one loads again when it ends if the selection changed.
                if (!estaCargando)
                {
                    estaCargando = true;
                    Loading.SetCargando(this, "Cargando...");

                    // With no route selected, all routes are queried and ruta?.Id passes null, so
                    // one row is built per route.
                    var rutas = ruta != null ? new List<Ruta> { ruta } : await Task.Run(() => Consultas.GetRutas());

                    var valoresExistentes = await Task.Run(() => Consultas.GetValoresLitro(periodo.FechaInicio, ruta?.Id));
                    var recibos = await Task.Run(() => Consultas.GetRecibosPeriodo(periodo.FechaInicio, periodo.FechaFin));

                    Loading.RemoveCargando(this);

                    foreach (var r in rutas)
                    {
                        // Matches the stored value for the period to this route by Id.
                        var valor = valoresExistentes.FirstOrDefault(v => v.Ruta.Id == r.Id);

                        if (valor == null)
                        {
                            // For a route with no value in this period, takes the newest value by
                            // Fecha; for example, 1200 and a later 1250 seed 1250, and with no
                            // history the seed is 0.
                            var valoresAntiguos = await Task.Run(() => Consultas.GetValoresLitroPorRuta(r.Id));

                            decimal valorAnterior = 0;
                            if (valoresAntiguos.Count > 0)
                            {
                                valorAnterior = valoresAntiguos.OrderByDescending(v => v.Fecha).First().Valor;
                            }

                            valor = new ValorLitro()
                            {
                                Ruta = r,
                                Fecha = periodo.FechaInicio,
                                Valor = valorAnterior
                            };
                        }

                        // A route is locked if any recibo in the period is GENERADO and its
                        // Proveedor's Ruta has this Id; a null Proveedor or Ruta never matches.
                        bool tieneRecibo = recibos.Any(rec => rec.Estado == "GENERADO" && rec.Proveedor?.Ruta?.Id == r.Id);
                        valor.EstadoRecibo = tieneRecibo ? "GENERADO" : "";
                        valor.NoPuedeEditar = tieneRecibo;

                        ListaValores.Add(valor);
                    }
                    gridValores.ItemsSource = ListaValores;

                    estaCargando = false;
                    // Compares the selections against the objects captured at the start, by
                    // reference, so that a change made during the load gets one more pass.
                    if (cbxRuta.SelectedItem != ruta || cbxPeriodo.SelectedItem != periodo) await CargarValores();
                }
            }
            else
            {
                gridValores.ItemsSource = ListaValores;
            }
            // Always returns true; the result carries no information.
            return true;
        }

        private async void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // An empty list means no period is selected or no rows were built.
            if (ListaValores.Count == 0)
            {
                Mensaje.Show("Seleccione una Ruta y un Periodo primero.", "Datos Inválidos");
                return;
            }

            // Locked rows are left out of both the checks and the save.
            var paraGuardar = ListaValores.Where(v => !v.NoPuedeEditar).ToList();

            // Collects every row's Verificar result, so that one failing row stops the whole save
            // and its errors are shown from c.Error.
            Comando c = new Comando();
            foreach (ValorLitro v in paraGuardar)
            {
                c.AnexarComando(v.Verificar());
            }

            if (c.Validaciones.Count > 0)
            {
                Mensaje.Show(c.Error, "Datos Inválidos");
                return;
            }

            Loading.SetCargando(this, "Guardando...");
            var comando = await Task.Run(() => BusinessService.GuardarValoresLitro(paraGuardar));
            Loading.RemoveCargando(this);

            switch (comando.TipoRespuesta)
            {
                case TipoRespuesta.Exito:
                    Mensaje.Show("Datos Guardados.");
                    // Reloading after a successful save brings back the stored values and the
                    // current lock state.
                    await CargarValores();
                    break;
                case TipoRespuesta.ErrorInterno:
                    Mensaje.Show(comando.Error, "Error Interno");
                    break;
                case TipoRespuesta.DatosInvalidos:
                    Mensaje.Show(comando.Error, "Datos Inválidos");
                    break;
            }
        }

        private async void BtnValorARutas_Click(object sender, RoutedEventArgs e)
        {
            if (ListaValores.Count == 0)
            {
                Mensaje.Show("Seleccione un Periodo primero.", "Datos Inválidos");
                return;
            }

            object respuesta = Wind.Show(new RequestInfo("Valor litro", RequestInfo.TiposCampo.Decimal), "Escriba el valor por litro", this, 180, 300);

            if (respuesta != null)
            {
                decimal valor = 0;
                try
                {
                    // Input that cannot be converted leaves valor at 0, which the check below
                    // ignores.
                    valor = Convert.ToDecimal(respuesta);
                }
                catch { }

                // Zero or negative entries change nothing.
                if (valor > 0)
                {
                    foreach (var v in ListaValores)
                    {
                        if (!v.NoPuedeEditar)
                        {
                            v.Valor = valor;
                        }
                    }
                    // Assigning the same list again would not count as a change, so clearing first
                    // forces the grid to rebind and show the new values.
                    gridValores.ItemsSource = null;
                    gridValores.ItemsSource = ListaValores;
                }
            }
        }
    }
}
