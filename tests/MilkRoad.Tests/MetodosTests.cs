/*
 * Tests the BusinessService save methods end to end against the running test service: parameters,
 * per-route litre prices, daily route assignments, advances with installments, supplier receipts
 * and transporter payments. The helpers at the top save an advance with variable installments and
 * read it back by its description. They also list its installments in order and build a generated
 * receipt for the first half of March 2026. Each test saves through BusinessService and then
 * rereads rows through WebQuery, filtering by names or Ids unique to that test so rows from other
 * tests in the shared database are not picked up.
 */
using AlveRen.Sql;
using AlveRen.Web;
using MilkRoadModel;
using Xunit;

namespace MilkRoad.Tests
{
    /// <summary>
    /// Every class in this collection shares one ServicioPrueba fixture, and xUnit runs them one
    /// after another rather than in parallel, so the static WebQuery and Parametro state is never
    /// touched by two tests at once.
    /// </summary>
    [Collection("Servicio")]
    public class MetodosTests
    {
        /// <summary>
        /// Days 1 to 15 inclusive, so collections on 2, 3 and 5 March in the tests below fall
        /// inside it.
        /// </summary>
        static readonly Periodo Marzo = new Periodo { FechaInicio = new DateTime(2026, 3, 1), FechaFin = new DateTime(2026, 3, 15) };

        /// <summary>
        /// The beneficiary Id string is parsed into Valor, and ValorTotal is the sum of the
        /// installments, so 50, 30, 20 gives an advance of 100 in 3 installments. The description
        /// must be unique, because the advance is read back with Single.
        /// </summary>
        static Anticipo Anticipo(string tipo, string beneficiario, string descripcion, params decimal[] cuotas)
        {
            var anticipo = new Anticipo
            {
                Tipo = tipo, Valor = int.Parse(beneficiario), FechaOtorgamiento = new DateTime(2026, 2, 1),
                ValorTotal = cuotas.Sum(), NumeroCuotas = cuotas.Length, TipoCuotas = "VARIABLES",
                Descripcion = descripcion, Estado = "ACTIVO", Entidad = Registro.Entidad, FechaRegistro = DateTime.Now
            };
            // Installments are numbered from 1 in argument order. ValorOriginal keeps the starting
            // amount, because paying an installment later rewrites its Valor.
            var detalle = cuotas.Select((v, i) => new AnticipoDetalle { NumeroCuota = i + 1, Valor = v, ValorOriginal = v, Estado = "PENDIENTE" }).ToList();
            Assert.Equal(TipoRespuesta.Exito, BusinessService.GuardarAnticipoConCuotas(anticipo, detalle).TipoRespuesta);
            // The reread returns the stored row with its Id and Estado, which the callers need for
            // later filters.
            return WebQuery.GetWebList<Anticipo>($"Descripcion = '{descripcion}'").Single();
        }

        /// <summary>
        /// Ordering by NumeroCuota makes index 0 always installment #1, whatever order the rows
        /// come back in.
        /// </summary>
        static List<AnticipoDetalle> Cuotas(Anticipo anticipo) =>
            WebQuery.GetWebList<AnticipoDetalle>($"Anticipo = {anticipo.Id}").OrderBy(c => c.NumeroCuota).ToList();

        /// <summary>
        /// The temporary receipt carries the computed amounts; the entity, GENERADO state and
        /// generation time are the fields set here before it is saved.
        /// </summary>
        static ReciboPago Recibo(Proveedor proveedor)
        {
            var recibo = ReciboPago.GetReciboPagoTemporal(proveedor, Marzo, 1000);
            recibo.Entidad = proveedor.Entidad;
            recibo.Estado = "GENERADO";
            recibo.FechaGenera = DateTime.Now;
            return recibo;
        }

        /// <summary>
        /// Both saves keep their own row (two rows with the same code), and after a reload the one
        /// with the later Fecha is the value in force.
        /// </summary>
        [Fact]
        public void GuardarParametrosAgregaFilasYLaUltimaGana()
        {
            var entidad = Registro.Entidad;
            var primero = new Parametro { Entidad = entidad, Codigo = "RECIBO_HEADER_L1", Valor = "Primero", Fecha = DateTime.Now.AddMinutes(-1) };
            var segundo = new Parametro { Entidad = entidad, Codigo = "RECIBO_HEADER_L1", Valor = "Segundo", Fecha = DateTime.Now };

            Assert.Equal(TipoRespuesta.Exito, BusinessService.GuardarParametros(new List<Parametro> { primero }).TipoRespuesta);
            Assert.Equal(TipoRespuesta.Exito, BusinessService.GuardarParametros(new List<Parametro> { segundo }).TipoRespuesta);
            // ReciboHeaderL1 is read from loaded static state, so without this reload it would not
            // reflect the two saves.
            Parametro.CargarParametros();

            Assert.Equal("Segundo", Parametro.ReciboHeaderL1);
            Assert.Equal(2, WebQuery.GetWebList<Parametro>("Codigo = 'RECIBO_HEADER_L1'").Count);
        }

        [Fact]
        public void GuardarValoresLitroInsertaLosNuevosYActualizaLosQueTienenId()
        {
            var rutaA = Registro.Ruta("Ruta Valor A");
            var rutaB = Registro.Ruta("Ruta Valor B");
            // Guardar returns the stored row with its Id, so changing Valor and resaving it is an
            // update, while the second item without an Id is an insert.
            var existente = Registro.Guardar(new ValorLitro { Ruta = rutaA, Fecha = Marzo.FechaInicio, Valor = 900 }, $"Ruta = {rutaA.Id}");
            existente.Valor = 950;

            var respuesta = BusinessService.GuardarValoresLitro(new List<ValorLitro> { existente, new ValorLitro { Ruta = rutaB, Fecha = Marzo.FechaInicio, Valor = 800 } });

            Assert.Equal(TipoRespuesta.Exito, respuesta.TipoRespuesta);
            Assert.Equal(950m, WebQuery.GetWebList<ValorLitro>($"Ruta = {rutaA.Id}").Single().Valor);
            Assert.Equal(800m, WebQuery.GetWebList<ValorLitro>($"Ruta = {rutaB.Id}").Single().Valor);
        }

        [Fact]
        public void GuardarJornadaRutaOtraVezCambiaElTransportadorDelDia()
        {
            var ruta = Registro.Ruta("Ruta Jornada");
            var primero = Registro.Transportador("jornada1");
            var segundo = Registro.Transportador("jornada2");
            // Both jornadas share the route and the day 4 March 2026 and differ only in
            // transporter.
            JornadaRuta Jornada(Usuario transportador) => new JornadaRuta
            {
                Entidad = ruta.Entidad, Ruta = ruta, Fecha = new DateTime(2026, 3, 4), Transportador = transportador,
                FechaRegistro = DateTime.Now, UsuarioRegistro = transportador
            };

            Assert.Equal(TipoRespuesta.Exito, BusinessService.GuardarJornadaRuta(Jornada(primero)).TipoRespuesta);
            // The second save for the same route and day replaces the transporter instead of
            // adding a row, which Single below relies on.
            Assert.Equal(TipoRespuesta.Exito, BusinessService.GuardarJornadaRuta(Jornada(segundo)).TipoRespuesta);

            var jornada = WebQuery.GetWebList<JornadaRuta>($"Ruta = {ruta.Id}").Single();
            Assert.Equal("jornada2", jornada.Transportador.Nombre);
            Assert.Equal(new DateTime(2026, 3, 4), jornada.Fecha);
        }

        [Fact]
        public void GuardarAnticipoConCuotasLigaLasCuotasSueltas()
        {
            var proveedor = Registro.Proveedor(Registro.Ruta("Ruta Anticipo"), "Carla Anticipo");

            // Advance of 100 split 50, 30, 20; the check is that every installment is linked to it
            // and kept in order.
            var anticipo = Anticipo("PROVEEDOR", proveedor.Id, "Anticipo cuotas sueltas", 50, 30, 20);

            Assert.Equal("ACTIVO", anticipo.Estado);
            Assert.Equal(new[] { 50m, 30m, 20m }, Cuotas(anticipo).Select(c => c.Valor));
        }

        [Fact]
        public void ReciboGeneradoTomaElSiguienteCodigoYLigaRecoleccionesYDescuentos()
        {
            var ruta = Registro.Ruta("Ruta Generar");
            var proveedor = Registro.Proveedor(ruta, "Dora Generar");
            var otro = Registro.Proveedor(ruta, "Eva Generar");
            Registro.Recoleccion(proveedor, new DateTime(2026, 3, 2), 10);
            Registro.Recoleccion(proveedor, new DateTime(2026, 3, 3), 20);
            Registro.Recoleccion(otro, new DateTime(2026, 3, 2), 5);
            // Two installments of 100 each. Only the first one is offered for payment, with 60
            // applied.
            var anticipo = Anticipo("PROVEEDOR", proveedor.Id, "Anticipo parcial", 100, 100);
            var cuota = Cuotas(anticipo)[0];
            // ValorAplicado is set only on this in-memory copy, which is what the save receives as
            // the discount to apply.
            cuota.ValorAplicado = 60;
            // DefaultIfEmpty(0) lets Max work when no receipt exists yet, so the first code
            // expected is then 1.
            int ultimo = WebQuery.GetWebList<ReciboPago>(null).Select(r => r.CodigoRecibo).DefaultIfEmpty(0).Max();

            Assert.Equal(TipoRespuesta.Exito, BusinessService.GuardarReciboPagoConDescuentos(Recibo(proveedor), new List<AnticipoDetalle> { cuota }).TipoRespuesta);
            // A receipt with no installments to discount is still valid; saving it after the first
            // checks that codes keep rising by one.
            Assert.Equal(TipoRespuesta.Exito, BusinessService.GuardarReciboPagoConDescuentos(Recibo(otro), new List<AnticipoDetalle>()).TipoRespuesta);

            var recibo = WebQuery.GetWebList<ReciboPago>($"Proveedor = {proveedor.Id}").Single();
            Assert.Equal(ultimo + 1, recibo.CodigoRecibo);
            Assert.Equal(ultimo + 2, WebQuery.GetWebList<ReciboPago>($"Proveedor = {otro.Id}").Single().CodigoRecibo);
            // Only this supplier's collections of 10 and 20 litres are linked, not the other
            // supplier's 5 on the same route.
            Assert.Equal(new[] { 10m, 20m }, recibo.ReciboRecolecciones.OrderBy(r => r.FechaRecoleccion).Select(r => r.CantidadLitros));
            var descuento = Assert.Single(recibo.ReciboDescuentos);
            Assert.Equal(60m, descuento.ValorAplicado);
            // Discount text is "Cuota #" plus the installment number, a dash and the advance
            // description.
            Assert.Equal("Cuota #1 — Anticipo parcial", descuento.Texto);

            var cuotas = Cuotas(anticipo);
            // Paying 60 of 100 closes installment 1 at 60. The unpaid 40 moves into installment 2,
            // giving 100 + 40 = 140, with a note of the amount carried.
            Assert.Equal(("PAGADO", 60m), (cuotas[0].Estado, cuotas[0].Valor));
            Assert.NotNull(cuotas[0].FechaPago);
            Assert.Equal(("PENDIENTE", 140m), (cuotas[1].Estado, cuotas[1].Valor));
            Assert.Equal("Incluye $40.00 acumulado de una cuota anterior", cuotas[1].AcumuladoTexto);
            // The advance stays active while installment 2 is still pending.
            Assert.Equal("ACTIVO", WebQuery.GetWebList<Anticipo>($"Id = {anticipo.Id}").Single().Estado);
        }

        [Fact]
        public void PagoDeLaUltimaCuotaCierraElAnticipoOPasaElRestoAUnaCuotaNueva()
        {
            var ruta = Registro.Ruta("Ruta Cierre");
            var completo = Registro.Proveedor(ruta, "Fabio Cierre");
            var parcial = Registro.Proveedor(ruta, "Gina Cierre");
            // Each advance has a single installment of 80; one is paid in full and the other with
            // 50.
            var anticipoCompleto = Anticipo("PROVEEDOR", completo.Id, "Anticipo completo", 80);
            var anticipoParcial = Anticipo("PROVEEDOR", parcial.Id, "Anticipo ultima parcial", 80);
            var cuotaCompleta = Cuotas(anticipoCompleto)[0];
            cuotaCompleta.ValorAplicado = 80;
            var cuotaParcial = Cuotas(anticipoParcial)[0];
            cuotaParcial.ValorAplicado = 50;
            Registro.Recoleccion(completo, new DateTime(2026, 3, 5), 10);
            Registro.Recoleccion(parcial, new DateTime(2026, 3, 5), 10);

            // Results are not asserted here; the stored state of the advances and installments is
            // checked afterwards.
            BusinessService.GuardarReciboPagoConDescuentos(Recibo(completo), new List<AnticipoDetalle> { cuotaCompleta });
            BusinessService.GuardarReciboPagoConDescuentos(Recibo(parcial), new List<AnticipoDetalle> { cuotaParcial });

            Assert.Equal("PAGADO", WebQuery.GetWebList<Anticipo>($"Id = {anticipoCompleto.Id}").Single().Estado);
            // Paying 50 of the last installment of 80 leaves 30, which has no later installment to
            // join, so a new installment #2 of 30 is created and flagged as carried.
            var nueva = Cuotas(anticipoParcial)[1];
            Assert.Equal((2, 30m, "PENDIENTE"), (nueva.NumeroCuota, nueva.Valor, nueva.Estado));
            Assert.True(nueva.TieneAcumulado);
            Assert.Equal("ACTIVO", WebQuery.GetWebList<Anticipo>($"Id = {anticipoParcial.Id}").Single().Estado);
        }

        [Fact]
        public void PagoTransportadorTomaSuCodigoYLeeSusDescuentos()
        {
            var transportador = Registro.Transportador("pago1");
            var anticipo = Anticipo("TRANSPORTADOR", transportador.Id, "Anticipo transportador", 70);
            var cuota = Cuotas(anticipo)[0];
            cuota.ValorAplicado = 70;
            // ValorTotal is 1000 minus the 70 discount, i.e. 930.
            var pago = new PagoTransportador
            {
                Entidad = transportador.Entidad, Transportador = transportador, FechaGenera = DateTime.Now, Estado = "GENERADO",
                PeriodoInicio = Marzo.FechaInicio, PeriodoFin = Marzo.FechaFin, ValorBase = 1000, ValorOtrosDescuentos = 70, ValorTotal = 930
            };

            Assert.Equal(TipoRespuesta.Exito, BusinessService.GuardarPagoTransportadorConDescuentos(pago, new List<AnticipoDetalle> { cuota }).TipoRespuesta);

            var guardado = WebQuery.GetWebList<PagoTransportador>($"Transportador = {transportador.Id}").Single();
            Assert.True(guardado.CodigoPago > 0);
            // NombrePago is "#" plus the code padded to five digits, for example code 42 gives
            // "#00042".
            Assert.Equal("#" + guardado.CodigoPago.ToString().PadLeft(5, '0'), guardado.NombrePago);
            Assert.Equal("Cuota #1 — Anticipo transportador", Assert.Single(guardado.PagoDescuentos).Texto);
            // The only installment was paid in full, so the advance closes.
            Assert.Equal("PAGADO", WebQuery.GetWebList<Anticipo>($"Id = {anticipo.Id}").Single().Estado);
        }

        [Fact]
        public void DatosInvalidosOUnErrorDeLaBaseNoGuardanNada()
        {
            var proveedor = Registro.Proveedor(Registro.Ruta("Ruta Invalido"), "Hugo Invalido");
            Registro.Recoleccion(proveedor, new DateTime(2026, 3, 6), 10);

            // A total of 0 is rejected before anything is saved, with DatosInvalidos and the given
            // message.
            var sinTotal = Recibo(proveedor);
            sinTotal.ValorTotal = 0;
            var invalido = BusinessService.GuardarReciboPagoConDescuentos(sinTotal, new List<AnticipoDetalle>());
            Assert.Equal(TipoRespuesta.DatosInvalidos, invalido.TipoRespuesta);
            Assert.Equal("El total a pagar debe ser mayor a 0.", invalido.Error);

            // An installment Id that does not exist makes the save fail inside the service,
            // reported as ErrorInterno.
            var cuotaInexistente = new AnticipoDetalle { Id = "999999", NumeroCuota = 1, Valor = 10, ValorAplicado = 10 };
            var error = BusinessService.GuardarReciboPagoConDescuentos(Recibo(proveedor), new List<AnticipoDetalle> { cuotaInexistente });
            Assert.Equal(TipoRespuesta.ErrorInterno, error.TipoRespuesta);

            // An advance missing its required fields is rejected as invalid data.
            var sinAnticipo = BusinessService.GuardarAnticipoConCuotas(new Anticipo { Tipo = "PROVEEDOR" }, new List<AnticipoDetalle>());
            Assert.Equal(TipoRespuesta.DatosInvalidos, sinAnticipo.TipoRespuesta);

            // After the failures, the test expects no receipt for this supplier and its collection
            // still unlinked from any receipt.
            Assert.Empty(WebQuery.GetWebList<ReciboPago>($"Proveedor = {proveedor.Id}"));
            Assert.Null(WebQuery.GetWebList<Recoleccion>($"Proveedor = {proveedor.Id}").Single().ReciboPago);
        }
    }
}
