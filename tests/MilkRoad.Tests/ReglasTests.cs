/*
 * Tests rules that save nothing: building and naming periods, lists of recent days, splitting an
 * advance into fixed installments, collecting validation messages in Comando, cleaning and
 * capitalizing text, and the culture set by Helpers.SetCulture.
 */
using System.Globalization;
using AlveRen.Extensions;
using AlveRen.Sql;
using MilkRoadModel;
using Xunit;

namespace MilkRoad.Tests
{
    [Collection("Servicio")]
    public class ReglasTests
    {
        [Fact]
        public void PeriodosDelAñoSonQuincenasOMesesDelMasNuevoAlMasViejo()
        {
            // 2024 is a leap year. It has 24 fortnights listed newest first, so the first starts
            // on 16 December, and the second half of February ends on 29 February.
            var quincenas = Periodo.GetPeriodosPorAño(2024, TipoPeriodo.Quincena, futuros: true);
            Assert.Equal(24, quincenas.Count);
            Assert.Equal(new DateTime(2024, 12, 16), quincenas[0].FechaInicio);
            var febrero = quincenas.Single(p => p.FechaInicio == new DateTime(2024, 2, 16));
            Assert.Equal(new DateTime(2024, 2, 29), febrero.FechaFin);
            Assert.Equal("FEBRERO-02", febrero.Nombre);

            Assert.Equal(12, Periodo.GetPeriodosPorAño(2024, TipoPeriodo.Mes, futuros: true).Count);
            // Without futuros, next year gives nothing and the current year gives only periods
            // that have already started.
            Assert.Empty(Periodo.GetPeriodosPorAño(DateTime.Now.Year + 1));
            Assert.All(Periodo.GetPeriodosPorAño(DateTime.Now.Year), p => Assert.True(p.FechaInicio <= DateTime.Now));
        }

        [Fact]
        public void LaQuincenaDeUnaFechaVaDel1Al15YDel16AlFinDeMes()
        {
            Assert.Equal(new DateTime(2024, 2, 1), Periodo.GetInicioPeriodoPorFecha(new DateTime(2024, 2, 15)));
            Assert.Equal(new DateTime(2024, 2, 16), Periodo.GetInicioPeriodoPorFecha(new DateTime(2024, 2, 16)));
            Assert.Equal(new DateTime(2024, 2, 15), Periodo.GetFinPeriodoPorFecha(new DateTime(2024, 2, 1)));
            Assert.Equal(new DateTime(2024, 2, 29), Periodo.GetFinPeriodoPorFecha(new DateTime(2024, 2, 20)));
            Assert.Equal("MARZO-01", Periodo.GetNombrePeriodoQuincena(new DateTime(2024, 3, 1), new DateTime(2024, 3, 15)));
            Assert.Equal("MARZO-02", Periodo.GetNombrePeriodoQuincena(new DateTime(2024, 3, 16), new DateTime(2024, 3, 31)));
        }

        [Fact]
        public void DiasDeLaQuincenaIncluyenElPrimerDia()
        {
            var hoy = DateTime.Now.Date;
            var inicio = Periodo.GetInicioPeriodoPorFecha(hoy);
            var fin = Periodo.GetFinPeriodoPorFecha(hoy);

            var todos = Dia.GetDiasEstaQuincena(futuros: true);
            // Both ends count, so a fortnight from the 1st to the 15th has 15 days, listed from
            // the last day back to the first.
            Assert.Equal((fin - inicio).Days + 1, todos.Count);
            Assert.Equal(fin, todos.First().Fecha.Date);
            Assert.Equal(inicio, todos.Last().Fecha.Date);

            var hastaHoy = Dia.GetDiasEstaQuincena();
            // Without futuros the list stops at today, which comes first and is named "Hoy".
            Assert.Equal((hoy - inicio).Days + 1, hastaHoy.Count);
            Assert.Equal("Hoy", hastaHoy.First().Nombre);
            Assert.Single(Dia.GetDiasEstaQuincena(futuros: true, cantDays: 1));
        }

        [Fact]
        public void UltimosDiasSeNombranHoyAyerYElDiaDeLaSemana()
        {
            var dias = Dia.GetUltimosNDias(3);

            Assert.Equal(new[] { "Hoy", "Ayer" }, dias.Take(2).Select(d => d.Nombre));
            // The third day back is named by its weekday in Colombian Spanish, capitalized.
            Assert.Equal(DateTime.Now.AddDays(-2).ToString("dddd", new CultureInfo("es-CO")).Capitalize(), dias[2].Nombre);
            Assert.Empty(Dia.GetUltimosNDias(0));
        }

        [Fact]
        public void CuotasFijasRepartenElTotalYLaUltimaAjustaElRedondeo()
        {
            var cuotas = Anticipo.GenerarCuotasFijas(new Anticipo { ValorTotal = 100, NumeroCuotas = 3 });

            // 100 / 3 is rounded to 33.33 for the first two installments, and the last takes the
            // rest: 100 − 66.66 = 33.34.
            Assert.Equal(new[] { 33.33m, 33.33m, 33.34m }, cuotas.Select(c => c.Valor));
            Assert.Equal(new[] { 1, 2, 3 }, cuotas.Select(c => c.NumeroCuota));
            Assert.All(cuotas, c => Assert.Equal("PENDIENTE", c.Estado));
            Assert.Empty(Anticipo.GenerarCuotasFijas(new Anticipo { ValorTotal = 100, NumeroCuotas = 0 }));
        }

        [Fact]
        public void ComandoConValidacionesEsDatosInvalidosYAnexarLasJunta()
        {
            // A null message means success; any text is treated as an internal error.
            Assert.Equal(TipoRespuesta.Exito, new Comando(null).TipoRespuesta);
            Assert.Equal(TipoRespuesta.ErrorInterno, new Comando("falla").TipoRespuesta);

            var todos = new Comando();
            todos.AnexarComando(new ValorLitro { Valor = 1, Fecha = DateTime.Now }.Verificar());
            // Messages are joined in order: the missing Ruta from the first price, then the
            // missing Fecha and the Valor that is not above zero from the second. Any message
            // makes the result DatosInvalidos.
            todos.AnexarComando(new ValorLitro { Ruta = new Ruta() }.Verificar());

            Assert.Equal(TipoRespuesta.DatosInvalidos, todos.TipoRespuesta);
            Assert.Equal(new[] { "La Ruta es Obligatoria.", "La Fecha es Obligatoria.", "El Valor del litro, debe ser mayor a '0'." }, todos.Validaciones);
            Assert.Contains("La Fecha es Obligatoria.", todos.Error);
        }

        [Fact]
        public void TextosSeGuardanLimpiosYSeMuestranCapitalizados()
        {
            // Repeated spaces collapse to one and the ends are trimmed.
            Assert.Equal("Juan de la Cruz", Operadores.ToTextDatabase("  Juan   de la  Cruz "));
            Assert.Equal("Juan De La Cruz", "juan de la cruz".ToTextDatabase().Capitalize());
            Assert.Equal("Miércoles", "miércoles".Capitalize());
        }

        [Fact]
        public async Task CulturaEsEspañolDeColombiaConPuntoDecimal()
        {
            Helpers.SetCulture();
            // The format is also run on a new task to check that threads other than the caller's
            // get the same culture.
            var enOtroHilo = await Task.Run(() => 1234.5m.ToString("$#,##0.00"));

            // The test expects a dot as the decimal separator and a comma for grouping, while
            // month names stay in lower-case Spanish.
            Assert.Equal("$1,234.50", 1234.5m.ToString("$#,##0.00"));
            Assert.Equal("$1,234.50", enOtroHilo);
            Assert.Equal(12.5m, Convert.ToDecimal("12.5"));
            Assert.Equal("enero", new DateTime(2024, 1, 1).ToString("MMMM"));
        }
    }
}
