/*
 * Checks general model behaviour through the test service: saving and reloading with references,
 * updating by Id, rejecting objects that fail Verificar, and mapping service and connection
 * failures to ErrorInterno. It also checks the server clock, choosing the newest parameter of each
 * code, choosing the day's litre price, and the amounts computed for a temporary receipt. Tests
 * that read static parameters call Parametro.CargarParametros after saving so the new rows are
 * used.
 */
using System.Net.Http;
using AlveRen.Sql;
using AlveRen.Web;
using MilkRoadModel;
using Xunit;

namespace MilkRoad.Tests
{
    [Collection("Servicio")]
    public class ModeloTests
    {
        [Fact]
        public void ProveedorGuardadoVuelveConSuRutaYLaRutaLoCuenta()
        {
            var ruta = Registro.Ruta("Ruta Guardado");
            Registro.Proveedor(ruta, "Ana Guardado");

            // Besides the filter, the query also receives the route's entity Id.
            var proveedor = WebQuery.GetWebList<Proveedor>($"Nombres = 'Ana Guardado'", ruta.Entidad.Id).Single();

            Assert.Equal("Ruta Guardado", proveedor.Ruta.Nombre);
            Assert.Equal("MilkRoad", proveedor.Ruta.Entidad.Nombre);
            // The route is new, so exactly one supplier is counted for it.
            Assert.Equal(1, WebQuery.GetWebList<Ruta>($"Id = {ruta.Id}").Single().CantidadProveedores);
        }

        [Fact]
        public void GuardarActualizaLaFilaPorSuId()
        {
            var ruta = Registro.Ruta("Ruta Antes");
            ruta.Nombre = "Ruta Despues";

            Assert.Equal(TipoRespuesta.Exito, BusinessService.Guardar(ruta).TipoRespuesta);

            Assert.Equal("Ruta Despues", WebQuery.GetWebList<Ruta>($"Id = {ruta.Id}").Single().Nombre);
            // The save changed the row in place: the new name is found under the same Id and no
            // row keeps the old name.
            Assert.Empty(WebQuery.GetWebList<Ruta>("Nombre = 'Ruta Antes'"));
        }

        [Fact]
        public void ObjetoQueNoPasaVerificarNoSeGuarda()
        {
            // A name made only of a space fails Verificar, so the save returns DatosInvalidos with
            // its message and stores nothing.
            var respuesta = BusinessService.Guardar(new Ruta { Entidad = Registro.Entidad, Nombre = " " });

            Assert.Equal(TipoRespuesta.DatosInvalidos, respuesta.TipoRespuesta);
            Assert.Equal("El Nombre de la Ruta es Obligatorio.", respuesta.Error);
            Assert.Empty(WebQuery.GetWebList<Ruta>("Nombre = ' '"));
        }

        [Fact]
        public void ErroresDelServicioYDeLaConexionVuelvenComoErrorInterno()
        {
            // Saving with an Id that has no row fails in the service and comes back as
            // ErrorInterno, with the Id in the error text.
            var inexistente = BusinessService.Guardar(new Ruta { Id = "999999", Entidad = Registro.Entidad, Nombre = "Fantasma" });
            Assert.Equal(TipoRespuesta.ErrorInterno, inexistente.TipoRespuesta);
            Assert.Contains("999999", inexistente.Error);

            // A bad filter on the query path throws HttpRequestException instead of returning a
            // response object.
            Assert.Throws<HttpRequestException>(() => WebQuery.GetWebList<Ruta>("ColumnaQueNoExiste = 1"));

            // The save URL points at a local port with no service, so the save fails for lack of a
            // connection.
            WebQuery.UrlSetData = "https://127.0.0.1:1/SetData.ashx";
            try
            {
                var sinConexion = BusinessService.Guardar(new Ruta { Entidad = Registro.Entidad, Nombre = "Sin Conexion" });
                Assert.Equal(TipoRespuesta.ErrorInterno, sinConexion.TipoRespuesta);
                Assert.False(string.IsNullOrWhiteSpace(sinConexion.Error));
            }
            finally
            {
                // Resets the connection settings so the tests after this one reach the test
                // service again.
                DataConec.SetConexion();
            }
        }

        [Fact]
        public void TimeHelperDaLaHoraDelServicio()
        {
            // The service runs on this machine, so its time must be within 5 seconds of the local
            // clock.
            Assert.InRange(TimeHelper.GetServerDateTime(), DateTime.Now.AddSeconds(-5), DateTime.Now.AddSeconds(5));
        }

        [Fact]
        public void CargarParametrosTomaElMasNuevoDeCadaCodigoEnElAño()
        {
            var ahora = DateTime.Now;
            // For PORRETFUENTE, the value 5 dated now is newer than the value 4 dated 1 January of
            // this year, so 5 wins. PORRETICA is dated in the previous year, so it is not loaded
            // and Reteica stays 0.
            Registro.Parametro("PORRETFUENTE", "5", ahora);
            Registro.Parametro("PORRETFUENTE", "4", new DateTime(ahora.Year, 1, 1));
            Registro.Parametro("PORRETICA", "9", new DateTime(ahora.Year - 1, 12, 30));

            Parametro.CargarParametros();

            Assert.Equal(5m, Parametro.PorcentajeRetFuente);
            Assert.Equal(0m, Parametro.PorcentajeReteica);
            // A rate of 5 applied to 100 gives 5.
            Assert.Equal(5m, Parametro.CalcularRetFuente(100m));
        }

        [Fact]
        public void ElValorLitroMasNuevoDelDiaEsElDeLaRuta()
        {
            var ruta = Registro.Ruta("Ruta Dos Precios");
            var dia = new DateTime(2026, 4, 1);
            // Three prices on the same day at 00:00, 09:00 and 10:00; the one at 10:00, 1450, is
            // the one used.
            Registro.Guardar(new ValorLitro { Ruta = ruta, Fecha = dia, Valor = 1300 }, $"Ruta = {ruta.Id}");
            Registro.Guardar(new ValorLitro { Ruta = ruta, Fecha = dia.AddHours(9), Valor = 1400 }, $"Ruta = {ruta.Id}");
            Registro.Guardar(new ValorLitro { Ruta = ruta, Fecha = dia.AddHours(10), Valor = 1450 }, $"Ruta = {ruta.Id}");

            Assert.Equal(1450m, ReciboPago.GetValorLitro(new ReciboPago { Proveedor = Registro.Proveedor(ruta, "Dora Precios") }));
        }

        [Fact]
        public void ReciboTemporalCalculaLitrosPrecioFngYRetencion()
        {
            var ahora = DateTime.Now;
            // These rates are read from static state, so they take effect only after
            // CargarParametros below.
            Registro.Parametro("PORFNG", "1", ahora);
            Registro.Parametro("PORRET", "2", ahora);
            Registro.Parametro("UMBRALRET", "150000", ahora);
            Parametro.CargarParametros();

            var ruta = Registro.Ruta("Ruta Recibo");
            Registro.Guardar(new ValorLitro { Ruta = ruta, Fecha = new DateTime(2026, 3, 1), Valor = 1000 }, $"Ruta = {ruta.Id}");
            var proveedor = Registro.Proveedor(ruta, "Beto Recibo");
            Registro.Recoleccion(proveedor, new DateTime(2026, 3, 2), 100);
            Registro.Recoleccion(proveedor, new DateTime(2026, 3, 15), 50);
            Registro.Recoleccion(proveedor, new DateTime(2026, 3, 16), 70);
            // The collections on 2 and 15 March fall inside this period and the one on 16 March
            // falls outside, giving 100 + 50 = 150 litres.
            var periodo = new Periodo { FechaInicio = new DateTime(2026, 3, 1), FechaFin = new DateTime(2026, 3, 15) };

            var recibo = ReciboPago.GetReciboPagoTemporal(proveedor, periodo);

            Assert.Equal(2, recibo.ReciboRecolecciones.Count);
            Assert.Equal(150m, recibo.CantidadLitros);
            Assert.Equal(1000m, recibo.ValorLitro);
            // No receipt exists yet, so the price comes from the route: 150 × 1000 = 150000. FNG
            // at 1% is 1500 and retention at 2% is 3000, giving 150000 − 1500 − 3000 = 145500.
            Assert.Equal("RUTA", recibo.TipoDefinicionValorLitro);
            Assert.Equal(150000m, recibo.ValorLitrosTotal);
            Assert.Equal(1500m, recibo.ValorFNG);
            Assert.Equal(3000m, recibo.ValorRetencion); // exactamente en el umbral
            Assert.Equal(145500m, recibo.ValorTotal);

            recibo.Entidad = proveedor.Entidad;
            recibo.FechaGenera = ahora;
            // The saved receipt carries a price of 1200, which the next temporary receipt takes
            // from it instead of from the route.
            recibo.ValorLitro = 1200;
            Registro.Guardar(recibo, $"Proveedor = {proveedor.Id}");

            var siguiente = ReciboPago.GetReciboPagoTemporal(proveedor, periodo);
            Assert.Equal(1200m, siguiente.ValorLitro);
            Assert.Equal("RECIBO", siguiente.TipoDefinicionValorLitro);
            // 150 × 1200 = 180000, and 2% of that is 3600. With 1 as the third argument, no
            // retention is computed.
            Assert.Equal(3600m, siguiente.ValorRetencion);
            Assert.Equal(0m, ReciboPago.GetReciboPagoTemporal(proveedor, periodo, 1).ValorRetencion);
        }
    }
}
