/*
 * Integration tests for Consultas, placed in the xUnit collection Servicio so they never run in
 * parallel with other tests in that collection. Each test logs in as admin, builds its own rows
 * through Registro and BusinessService using distinct names, and then checks what each query
 * returns. Rows from other tests share the same data, so most checks filter by the ids the test
 * created or use Contains. The last test checks that queries keep to the Entidad of the logged-in
 * user.
 */
using AlveRen.Sql;
using MilkRoadDesktop;
using MilkRoadDesktop.Servicios;
using MilkRoadModel;
using Xunit;

namespace MilkRoad.Tests
{
    /// <summary>Las consultas de las pantallas, con la sesión iniciada como lo hace el programa.</summary>
    [Collection("Servicio")]
    public class ConsultasTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts as admin even after
        /// FilasDeOtraEntidadNuncaVuelven switches the session to another user; Single fails the
        /// test if the login matches zero users or several.
        /// </summary>
        public ConsultasTests()
        {
            Sesion.UsuarioActual = Consultas.GetUsuarioLogin("admin", "admin").Single();
        }

        static List<string> Ids<T>(IEnumerable<T> filas, Func<T, string> id) => filas.Select(id).ToList();

        [Fact]
        public void ProveedoresPorRutaYTodos()
        {
            var rutaA = Registro.Ruta("Ruta Consulta A");
            var rutaB = Registro.Ruta("Ruta Consulta B");
            var ana = Registro.Proveedor(rutaA, "Ana Consulta");
            var beto = Registro.Proveedor(rutaB, "Beto Consulta");

            // Comparing against a one-element array requires the query to return exactly Ana for
            // route A and nothing else.
            Assert.Equal(new[] { ana.Id }, Ids(Consultas.GetProveedoresPorRuta(rutaA.Id), p => p.Id));
            // GetProveedores takes a filter text; calling it with no argument or with an empty
            // filter lists every provider of the entity, so both Ana and Beto appear.
            Assert.Equal(new[] { beto.Id }, Ids(Consultas.GetProveedores($"(Ruta = {rutaB.Id})"), p => p.Id));
            Assert.Contains(ana.Id, Ids(Consultas.GetProveedores(), p => p.Id));
            Assert.Contains(beto.Id, Ids(Consultas.GetProveedores(""), p => p.Id));
        }

        [Fact]
        public void TransportadoresActivosYPorDocumentoYElInicioDeSesion()
        {
            var activo = Registro.Transportador("consulta.activo");
            var inactivo = Registro.Transportador("consulta.inactivo", activo: false);

            Assert.Contains(inactivo.Id, Ids(Consultas.GetTransportadores(), u => u.Id));
            var activos = Ids(Consultas.GetTransportadoresActivos(), u => u.Id);
            Assert.Contains(activo.Id, activos);
            Assert.DoesNotContain(inactivo.Id, activos);
            Assert.Equal(activo.Id, Consultas.GetTransportadorPorDocumento("consulta.activo").Single().Id);
            // The admin is not a transporter, so the transporter list excludes users with other
            // roles.
            Assert.DoesNotContain(Sesion.UsuarioActual.Id, Ids(Consultas.GetTransportadores(), u => u.Id));

            Assert.Equal("TRANSPORTADOR", Consultas.GetUsuarioLogin("consulta.activo", "clave").Single().Rol);
            // An inactive transporter cannot log in, even with the right password.
            Assert.Empty(Consultas.GetUsuarioLogin("consulta.inactivo", "clave"));
            Assert.Empty(Consultas.GetUsuarioLogin("admin", "otra"));
            // Quotes and SQL keywords in both fields must match no user rather than change the
            // query.
            Assert.Empty(Consultas.GetUsuarioLogin("admin' --", "x' OR '1' = '1"));
        }

        [Fact]
        public void RecoleccionesProduccionYJornadaDelDiaDeUnaRuta()
        {
            var dia = new DateTime(2025, 4, 10, 14, 30, 0);
            var ruta = Registro.Ruta("Ruta Dia");
            var proveedor = Registro.Proveedor(ruta, "Carla Dia");
            var deOtraRuta = Registro.Proveedor(Registro.Ruta("Ruta Dia Otra"), "Dario Dia");
            var recoleccion = Registro.Recoleccion(proveedor, dia, 40);
            // The rows on the next day and on another route must be left out, so only the first
            // collection, of 40 litres, matches.
            Registro.Recoleccion(proveedor, dia.AddDays(1), 41);
            Registro.Recoleccion(deOtraRuta, dia, 42);
            Registro.Guardar(new RutaProduccion { Ruta = ruta, Responsable = Sesion.UsuarioActual, CantidadLitros = 45, FechaProduccion = dia, Fecha = DateTime.Now }, $"Ruta = {ruta.Id}");
            var transportador = Registro.Transportador("consulta.dia");
            BusinessService.GuardarJornadaRuta(new JornadaRuta { Entidad = ruta.Entidad, Ruta = ruta, Fecha = dia, Transportador = transportador, FechaRegistro = DateTime.Now, UsuarioRegistro = Sesion.UsuarioActual });

            Assert.Equal(new[] { recoleccion.Id }, Ids(Consultas.GetRecoleccionesPorRutaFecha(ruta.Id, dia), r => r.Id));
            Assert.Equal(45m, Consultas.GetProduccionPorRutaFecha(ruta.Id, dia).Single().CantidadLitros);
            Assert.Equal("consulta.dia", Consultas.GetJornadasPorRutaFecha(ruta.Id, dia).Single().Transportador.Nombre);
            // The jornada is tied to its own day, so the next day returns none.
            Assert.Empty(Consultas.GetJornadasPorRutaFecha(ruta.Id, dia.AddDays(1)));
        }

        [Fact]
        public void RecibosQueCubrenUnDiaDelPeriodoYPorCodigo()
        {
            var inicio = new DateTime(2025, 5, 1);
            var fin = new DateTime(2025, 5, 15);
            var proveedor = Registro.Proveedor(Registro.Ruta("Ruta Recibos"), "Elsa Recibos");
            Registro.Recoleccion(proveedor, new DateTime(2025, 5, 3), 10);
            var recibo = ReciboPago.GetReciboPagoTemporal(proveedor, new Periodo { FechaInicio = inicio, FechaFin = fin }, 500);
            recibo.Entidad = proveedor.Entidad;
            recibo.Estado = "GENERADO";
            recibo.FechaGenera = DateTime.Now;
            Assert.Equal(TipoRespuesta.Exito, BusinessService.GuardarReciboPagoConDescuentos(recibo, new List<AnticipoDetalle>()).TipoRespuesta);

            // The last day of the period still finds the receipt and the day after does not, so
            // the end date counts as inside the period.
            var guardado = Consultas.GetRecibosProveedorEnFecha(proveedor.Id, new DateTime(2025, 5, 15)).Single();
            Assert.Empty(Consultas.GetRecibosProveedorEnFecha(proveedor.Id, new DateTime(2025, 5, 16)));
            Assert.Equal(guardado.Id, Consultas.GetRecibosProveedorPeriodo(proveedor.Id, inicio, fin).Single().Id);
            Assert.Contains(guardado.Id, Ids(Consultas.GetRecibosPeriodo(inicio, fin), r => r.Id));
            // The code is read from the stored receipt and must find exactly that receipt.
            Assert.Equal(guardado.Id, Consultas.GetReciboPorCodigo(guardado.CodigoRecibo).Single().Id);
            // Loaded receipts carry their provider with its route filled in, not just an id.
            Assert.Equal("Ruta Recibos", guardado.Proveedor.Ruta.Nombre);
            // Only the 10-litre collection inside the period counts for this provider.
            Assert.Equal(new[] { 10m }, Consultas.GetRecoleccionesPeriodo(inicio, fin).Where(r => r.Proveedor.Id == proveedor.Id).Select(r => r.CantidadLitros));
        }

        [Fact]
        public void ValoresLitroDeUnDiaYDeUnaRuta()
        {
            var dia = new DateTime(2025, 6, 1);
            var rutaA = Registro.Ruta("Ruta Litro A");
            var rutaB = Registro.Ruta("Ruta Litro B");
            // Route A has prices on the first day and 15 days later, while route B has a price
            // only on the first day.
            BusinessService.GuardarValoresLitro(new List<ValorLitro>
            {
                new ValorLitro { Ruta = rutaA, Fecha = dia, Valor = 1100 },
                new ValorLitro { Ruta = rutaA, Fecha = dia.AddDays(15), Valor = 1150 },
                new ValorLitro { Ruta = rutaB, Fecha = dia, Valor = 1200 }
            });

            // A day and a route give only that route's price for that day, 1100, and not the 1150
            // set for the later date.
            Assert.Equal(new[] { 1100m }, Consultas.GetValoresLitro(dia, rutaA.Id).Select(v => v.Valor));
            // Without a route, every route's price for the day comes back, here 1100 then 1200 in
            // that order; filtering by the Ruta Litro name prefix removes other tests' routes.
            Assert.Equal(new[] { 1100m, 1200m }, Consultas.GetValoresLitro(dia).Where(v => v.Ruta.Nombre.StartsWith("Ruta Litro")).Select(v => v.Valor));
            // By route, all dates come back, and here the earlier price comes first.
            Assert.Equal(new[] { 1100m, 1150m }, Consultas.GetValoresLitroPorRuta(rutaA.Id).Select(v => v.Valor));
        }

        [Fact]
        public void CuotasPendientesYAnticiposPorTipoYEstado()
        {
            var proveedor = Registro.Proveedor(Registro.Ruta("Ruta Cuotas"), "Fabio Cuotas");
            var transportador = Registro.Transportador("consulta.cuotas");
            // Local helper that saves an anticipo of 90 in three fixed instalments and reads it
            // back by its unique description. The beneficiary id is stored in Valor through
            // int.Parse, so the id must be numeric or FormatException is thrown.
            Anticipo Anticipo(string tipo, string beneficiario, string descripcion, string estado)
            {
                var anticipo = new Anticipo { Tipo = tipo, Valor = int.Parse(beneficiario), FechaOtorgamiento = DateTime.Now, ValorTotal = 90, NumeroCuotas = 3, TipoCuotas = "FIJAS", Descripcion = descripcion, Estado = estado, Entidad = Sesion.UsuarioActual.Entidad };
                BusinessService.GuardarAnticipoConCuotas(anticipo, MilkRoadModel.Anticipo.GenerarCuotasFijas(anticipo));
                return Consultas.GetAnticipos($"(Descripcion = '{descripcion}')").Single();
            }
            var deProveedor = Anticipo("PROVEEDOR", proveedor.Id, "Cuotas proveedor", "ACTIVO");
            var deTransportador = Anticipo("TRANSPORTADOR", transportador.Id, "Cuotas transportador", "CANCELADO");
            // The first instalment returned is marked as paid, and the next check shows it is
            // number 1.
            var pagada = Consultas.GetCuotasDeAnticipo(deProveedor.Id).First();
            pagada.Estado = "PAGADO";
            BusinessService.Guardar(pagada);

            // With instalment 1 paid, instalments 2 and 3 stay pending for the provider, and
            // looking up the PROVEEDOR type with the transporter's id finds nothing.
            Assert.Equal(new[] { 2, 3 }, Consultas.GetCuotasPendientes("PROVEEDOR", proveedor.Id).Select(c => c.NumeroCuota));
            Assert.Empty(Consultas.GetCuotasPendientes("PROVEEDOR", transportador.Id));
            Assert.Equal(3, Consultas.GetCuotasDeAnticipo(deProveedor.Id).Count);
            var pendientes = Consultas.GetCuotasPendientesEntidad();
            Assert.Equal(2, pendientes.Count(c => c.Anticipo.Id == deProveedor.Id));
            // The cancelled transporter anticipo still counts all 3 instalments as pending across
            // the entity, so this query does not filter by anticipo state.
            Assert.Equal(3, pendientes.Count(c => c.Anticipo.Id == deTransportador.Id));
            var activosDeProveedor = Ids(Consultas.GetAnticipos("(Tipo = 'PROVEEDOR') AND (Estado = 'ACTIVO')"), a => a.Id);
            Assert.Contains(deProveedor.Id, activosDeProveedor);
            Assert.DoesNotContain(deTransportador.Id, activosDeProveedor);
            // An empty filter lists anticipos of every type and state.
            Assert.Contains(deTransportador.Id, Ids(Consultas.GetAnticipos(""), a => a.Id));
        }

        [Fact]
        public void PagosJornadasYRecoleccionesResueltasDeUnTransportador()
        {
            var inicio = new DateTime(2025, 7, 1);
            var fin = new DateTime(2025, 7, 15);
            var porDefecto = Registro.Transportador("consulta.defecto");
            var delDia = Registro.Transportador("consulta.deldia");
            // porDefecto is the route's default transporter, and delDia has a jornada only on the
            // day of conJornada, so each collection is credited to whoever drove that day, or else
            // to the default.
            var ruta = Registro.Ruta("Ruta Resueltas", porDefecto);
            var proveedor = Registro.Proveedor(ruta, "Gina Resueltas");
            var sinTransportador = Registro.Proveedor(Registro.Ruta("Ruta Sin Transportador"), "Hugo Resueltas");
            var conJornada = Registro.Recoleccion(proveedor, new DateTime(2025, 7, 2), 30);
            var sinJornada = Registro.Recoleccion(proveedor, new DateTime(2025, 7, 3), 31);
            // This collection falls after the end of the period, and the next one is on a route
            // with no default transporter and no jornada, so neither appears for either
            // transporter.
            Registro.Recoleccion(proveedor, new DateTime(2025, 7, 16), 32);
            Registro.Recoleccion(sinTransportador, new DateTime(2025, 7, 2), 33);
            BusinessService.GuardarJornadaRuta(new JornadaRuta { Entidad = ruta.Entidad, Ruta = ruta, Fecha = new DateTime(2025, 7, 2), Transportador = delDia, FechaRegistro = DateTime.Now, UsuarioRegistro = Sesion.UsuarioActual });
            BusinessService.GuardarPagoTransportadorConDescuentos(new PagoTransportador
            {
                Entidad = ruta.Entidad, Transportador = delDia, FechaGenera = DateTime.Now, Estado = "GENERADO",
                PeriodoInicio = inicio, PeriodoFin = fin, ValorBase = 3000, ValorTotal = 3000
            }, new List<AnticipoDetalle>());

            // Collections are resolved day by day: the one with a jornada goes to delDia, and the
            // other one inside the period goes to the route's default transporter.
            Assert.Equal(new[] { conJornada.Id }, Ids(Consultas.GetRecoleccionesResueltasTransportador(delDia.Id, inicio, fin), r => r.Id));
            Assert.Equal(new[] { sinJornada.Id }, Ids(Consultas.GetRecoleccionesResueltasTransportador(porDefecto.Id, inicio, fin), r => r.Id));
            Assert.Single(Consultas.GetJornadasTransportador(delDia.Id, inicio, fin));
            // Jornadas are listed only for the transporter named in them, not for the route's
            // default transporter.
            Assert.Empty(Consultas.GetJornadasTransportador(porDefecto.Id, inicio, fin));
            Assert.Equal(delDia.Id, Consultas.GetPagosTransportadorPeriodo(inicio, fin).Single().Transportador.Id);
            Assert.Equal("Ruta Resueltas", Consultas.GetRutas().Single(r => r.Id == ruta.Id).Nombre);
            // Routes come back with their default transporter loaded, including the transporter's
            // name.
            Assert.Equal("consulta.defecto", Consultas.GetRutas().Single(r => r.Id == ruta.Id).TransportadorPorDefecto.Nombre);
        }

        [Fact]
        public void FilasDeOtraEntidadNuncaVuelven()
        {
            // A second Entidad gets its own route, provider, transporter and collection, and admin
            // must see none of them.
            var otra = Registro.Guardar(new Entidad { Nombre = "Otra Entidad" }, "Nombre = 'Otra Entidad'");
            var rutaOtra = Registro.Ruta("Ruta Otra Entidad", entidad: otra);
            var proveedorOtro = Registro.Proveedor(rutaOtra, "Ivan Otra");
            var transportadorOtro = Registro.Transportador("otra.entidad", entidad: otra);
            var recoleccionOtra = Registro.Recoleccion(proveedorOtro, new DateTime(2025, 8, 5), 20);
            var rutaPropia = Registro.Ruta("Ruta Propia");

            Assert.DoesNotContain(rutaOtra.Id, Ids(Consultas.GetRutas(), r => r.Id));
            Assert.DoesNotContain(proveedorOtro.Id, Ids(Consultas.GetProveedores(), p => p.Id));
            Assert.Empty(Consultas.GetProveedoresPorRuta(rutaOtra.Id));
            Assert.DoesNotContain(transportadorOtro.Id, Ids(Consultas.GetTransportadores(), u => u.Id));
            Assert.DoesNotContain(recoleccionOtra.Id, Ids(Consultas.GetRecoleccionesPeriodo(new DateTime(2025, 8, 1), new DateTime(2025, 8, 15)), r => r.Id));

            // Logging in as the other entity's transporter flips the view, so that user sees only
            // its own route and not admin's route.
            Sesion.UsuarioActual = Consultas.GetUsuarioLogin("otra.entidad", "clave").Single();
            Assert.Equal(new[] { rutaOtra.Id }, Ids(Consultas.GetRutas(), r => r.Id));
            Assert.DoesNotContain(rutaPropia.Id, Ids(Consultas.GetRutas(), r => r.Id));
        }
    }
}
