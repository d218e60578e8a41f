/*
 * Holds dated key/value settings and turns the current year's values into static financial rates
 * and receipt texts. CargarParametros must run before the calculation methods, because until then
 * every rate is zero and every text is empty. The Calcular methods are plain percentage formulas
 * over those statics. Verificar checks a single setting before it is saved, and lets receipt-text
 * settings have an empty value.
 */
using AlveRen.Extensions;
using AlveRen.Sql;
using AlveRen.Web;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace MilkRoadModel
{
    public class Parametro
    {
        [Campo("Id", true)] public string Id { get; set; }
        [Campo("Entidad", typeof(Entidad))] public Entidad Entidad { get; set; }
        [Campo("Codigo")] public string Codigo { get; set; }
        [Campo("Valor")] public string Valor { get; set; }
        [Campo("Fecha")] public DateTime Fecha { get; set; }

        // Reglas financieras (cargadas desde parámetros del servidor)
        public static decimal ValorUmbralRetencionActual { get; set; }
        public static decimal PorcentajeRetencion { get; set; }
        public static decimal PorcentajeFNG { get; set; }

        // Textos del encabezado y pie del recibo de pago
        public static string ReciboHeaderL1 { get; set; } = "";
        public static string ReciboHeaderL2 { get; set; } = "";
        public static string ReciboHeaderL3 { get; set; } = "";
        public static string ReciboFooterL1 { get; set; } = "";
        public static string ReciboFooterL2 { get; set; } = "";

        /// <summary>
        /// Loads only settings dated within the server's current calendar year and overwrites every
        /// static, so calling it again fully refreshes them.
        /// </summary>
        public static void CargarParametros()
        {
            Helpers.SetCulture();
            // Takes the server clock, with a local fallback, so the year does not depend on a
            // misset local clock.
            var now = TimeHelper.GetServerDateTime();
            var inicioAnio = new DateTime(now.Year, 1, 1);
            // January 1 of next year minus one day gives December 31 of this year.
            var finAnio = new DateTime(now.Year, 1, 1).AddYears(1).AddDays(-1);

            var lista = WebQuery.GetWebList<Parametro>(
                $"(Fecha BETWEEN '{inicioAnio.ToString("dd/MM/yyyy")}' AND '{finAnio.ToString("dd/MM/yyyy")}')")
                .OrderByDescending(p => p.Fecha).ToList();

            // A missing code, a null Valor or unparsable text all give 0; decimal.TryParse without
            // a provider reads the current culture's decimal separator.
            ValorUmbralRetencionActual =
                decimal.TryParse(lista.FirstOrDefault(p => p.Codigo == "UMBRALRET")?.Valor, out var umb)
                ? umb : 0m;
            PorcentajeRetencion =
                decimal.TryParse(lista.FirstOrDefault(p => p.Codigo == "PORRET")?.Valor, out var ret)
                ? ret : 0m;
            PorcentajeFNG =
                decimal.TryParse(lista.FirstOrDefault(p => p.Codigo == "PORFNG")?.Valor, out var fng)
                ? fng : 0m;
            PorcentajeRetFuente =
                decimal.TryParse(lista.FirstOrDefault(p => p.Codigo == "PORRETFUENTE")?.Valor, out var rf)
                ? rf : 0m;
            PorcentajeReteica =
                decimal.TryParse(lista.FirstOrDefault(p => p.Codigo == "PORRETICA")?.Valor, out var ri)
                ? ri : 0m;

            // Missing header and footer codes become empty strings rather than null, so receipt
            // printing can join them directly.
            ReciboHeaderL1 = lista.FirstOrDefault(p => p.Codigo == "RECIBO_HEADER_L1")?.Valor ?? "";
            ReciboHeaderL2 = lista.FirstOrDefault(p => p.Codigo == "RECIBO_HEADER_L2")?.Valor ?? "";
            ReciboHeaderL3 = lista.FirstOrDefault(p => p.Codigo == "RECIBO_HEADER_L3")?.Valor ?? "";
            ReciboFooterL1 = lista.FirstOrDefault(p => p.Codigo == "RECIBO_FOOTER_L1")?.Valor ?? "";
            ReciboFooterL2 = lista.FirstOrDefault(p => p.Codigo == "RECIBO_FOOTER_L2")?.Valor ?? "";
        }

        /// <summary>
        /// Only these three rates must be positive; RetFuente and Reteica may be zero.
        /// </summary>
        public static bool ParametrosValidos() =>
            PorcentajeFNG > 0 && PorcentajeRetencion > 0 && ValorUmbralRetencionActual > 0;

        public static decimal CalcularValorFNG(decimal valorLitrosTotal) =>
            valorLitrosTotal * PorcentajeFNG / 100m;

        /// <summary>
        /// The threshold is inclusive. For example, with a threshold of 1,000,000 and a rate of
        /// 2.5: 1,200,000 gives 30,000, 1,000,000 gives 25,000 and 999,999 gives 0.
        /// </summary>
        public static decimal CalcularValorRetencion(decimal valorLitrosTotal) =>
            valorLitrosTotal >= ValorUmbralRetencionActual
                ? valorLitrosTotal * PorcentajeRetencion / 100m
                : 0m;

        // Impuestos del recibo de pago — ReteFuente y ReteICA
        public static decimal PorcentajeRetFuente { get; set; }
        public static decimal PorcentajeReteica { get; set; }

        /// <summary>
        /// Percentages are stored as whole numbers, so a rate of 4 on a base of 50,000 gives 2,000.
        /// </summary>
        public static decimal CalcularRetFuente(decimal valorBase) =>
            valorBase * PorcentajeRetFuente / 100m;

        public static decimal CalcularReteica(decimal valorBase) =>
            valorBase * PorcentajeReteica / 100m;


        public Comando Verificar()
        {
            var r = new Comando();
            if (Entidad == null) r.Validaciones.Add("La Entidad es Obligatoria.");
            if (string.IsNullOrWhiteSpace(Codigo)) r.Validaciones.Add("El Codigo del parametro es Obligatorio.");
            // Codes beginning with RECIBO_ are receipt texts and may be blank, which matches the
            // empty-string default applied when they are loaded.
            if (!(Codigo?.StartsWith("RECIBO_") == true) && string.IsNullOrWhiteSpace(Valor)) r.Validaciones.Add("El Valor del parametro es Obligatorio.");
            if (Fecha.Year < 1991) r.Validaciones.Add("La Fecha del parametro es Obligatorio.");
            return r;
        }
    }
}
