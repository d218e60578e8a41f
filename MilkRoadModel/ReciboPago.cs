/*
 * Models a supplier's payment receipt for one period and computes a provisional one from the
 * period's collections. GetReciboPagoTemporal queries those collections, picks the price per
 * liter, then derives gross value, FNG, retention and net total through Parametro, so
 * Parametro.CargarParametros must already have run. GetValorLitro prefers the price from the
 * supplier's latest receipt over the route's latest price, and records which source it used.
 * ReciboPagoInput carries a receipt together with its discount lines to BusinessService.
 */
using AlveRen.Extensions;
using AlveRen.Sql;
using AlveRen.Web;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MilkRoadModel
{
    public class ReciboPagoInput
    {
        public ReciboPago Recibo { get; set; }
        public List<AnticipoDetalle> Descuentos { get; set; }
    }
    public class ReciboPago
    {
        [Campo("Id", true)] public string Id { get; set; }
        [Campo("Entidad", typeof(Entidad))] public Entidad Entidad { get; set; }
        [Campo("Proveedor", typeof(Proveedor))] public Proveedor Proveedor { get; set; }
        [Campo("FechaGenera")] public DateTime FechaGenera { get; set; }
        [Campo("Estado")] public string Estado { get; set; }
        [Campo("PeriodoInicio")] public DateTime PeriodoInicio { get; set; }
        [Campo("PeriodoFin")] public DateTime PeriodoFin { get; set; }
        [Campo("ValorLitro")] public decimal ValorLitro { get; set; }
        [Campo("CantidadLitros")] public decimal CantidadLitros { get; set; }
        [Campo("ValorLitrosTotal")] public decimal ValorLitrosTotal { get; set; }
        [Campo("ValorFNG")] public decimal ValorFNG { get; set; }
        [Campo("ValorRetencion")] public decimal ValorRetencion { get; set; }
        [Campo("ValorOtrosDescuentos")] public decimal ValorOtrosDescuentos { get; set; }
        [Campo("ValorTotal")] public decimal ValorTotal { get; set; }
        [Campo("CodigoRecibo")] public int CodigoRecibo { get; set; }

        /// <summary>
        /// Loaded by a correlated SQL Server subquery that returns the receipt's collections as a
        /// JSON array through FOR JSON PATH.
        /// </summary>
        [Campo("ReciboRecolecciones", SubConsulta =
            @"(SELECT        Id, Fecha, CantidadLitros, Estado, FechaRecoleccion
                                                    FROM            Recoleccion
                                                    WHERE        (Recoleccion.ReciboPago = ReciboPago.Id)
                                                    FOR JSON PATH)")]
        public List<Recoleccion> ReciboRecolecciones { get; set; }

        /// <summary>
        /// Includes only discounts of type PROVEEDOR whose Valor column matches this receipt's Id,
        /// joined to their installment and advance for the description.
        /// </summary>
        [Campo("ReciboDescuentos", SubConsulta =
            @"(SELECT        rd.Id, rd.ValorAplicado, ad.NumeroCuota, a.Descripcion
                                                    FROM            ReciboDescuento rd
                                                    INNER JOIN      AnticipoDetalle ad ON rd.AnticipoDetalle = ad.Id
                                                    INNER JOIN      Anticipo a ON ad.Anticipo = a.Id
                                                    WHERE        (rd.Tipo = 'PROVEEDOR') AND (rd.Valor = ReciboPago.Id)
                                                    FOR JSON PATH)")]
        public List<ReciboDescuentoResumen> ReciboDescuentos { get; set; }


        public string NombrePeriodo { get { return Periodo.GetNombrePeriodoQuincena(PeriodoInicio, PeriodoFin); } }
        /// <summary>
        /// CodigoRecibo is zero-padded to five digits, so 42 is shown as "#00042"; while Id is null
        /// the text shows the receipt is not generated.
        /// </summary>
        public string NombreRecibo { get { if (Id != null) return "#" + CodigoRecibo.ToString().PadLeft(5, '0'); else return "No generado."; } }

        /// <summary>
        /// Builds a receipt that is never saved, and its Id, Entidad and FechaGenera are left
        /// unset, so Verificar fails on them until the caller fills them in.
        /// </summary>
        public static ReciboPago GetReciboPagoTemporal(Proveedor proveedor, Periodo periodo, decimal precioLitro = 0)
        {
            var r = new ReciboPago();
            r.Proveedor = proveedor;
            r.Estado = "PENDIENTE";
            r.PeriodoInicio = periodo.FechaInicio;
            r.PeriodoFin = periodo.FechaFin;

            // Only collections whose collection date falls in the period are counted, with dates
            // sent in dd/MM/yyyy form.
            var lis = WebQuery.GetWebList<Recoleccion>($"(Proveedor = {proveedor.Id}) AND (FechaRecoleccion BETWEEN '{periodo.FechaInicio.ToString("dd/MM/yyyy")}' AND '{periodo.FechaFin.ToString("dd/MM/yyyy")}')");
            r.ReciboRecolecciones = lis;

            // A positive precioLitro overrides the lookup, in which case TipoDefinicionValorLitro
            // stays empty.
            if (precioLitro > 0)
                r.ValorLitro = precioLitro;
            else
                r.ValorLitro = GetValorLitro(r);

            r.CantidadLitros = lis.Sum(rc => rc.CantidadLitros);
            r.ValorLitrosTotal = r.CantidadLitros * r.ValorLitro;
            r.ValorFNG = Parametro.CalcularValorFNG(r.ValorLitrosTotal);
            r.ValorRetencion = Parametro.CalcularValorRetencion(r.ValorLitrosTotal);
            // ValorOtrosDescuentos is still 0 here, so for example 200 liters at 1,500 gives
            // 300,000, and with a 1% FNG rate and the total under the retention threshold the net
            // is 297,000.
            r.ValorTotal = r.ValorLitrosTotal - r.ValorFNG - r.ValorRetencion - r.ValorOtrosDescuentos;

            return r;
        }

        /// <summary>Variable string que se asigna adentro del metodo GetValorLitro. "RECIBO" o "RUTA".</summary>
        public string TipoDefinicionValorLitro { get; set; } = "";

        /// <summary>Toma el valor del litro del último recibo del proveedor; si no tiene recibos, toma el último valor de litro registrado para su ruta.</summary>
        public static decimal GetValorLitro(ReciboPago reciboPago)
        {
            var proveedor = reciboPago.Proveedor;
            decimal valorLitro = 0;
            var lisRecibos = WebQuery.GetWebList<ReciboPago>($"(Proveedor = {proveedor.Id})");
            var lisValorRuta = WebQuery.GetWebList<ValorLitro>($"(Ruta = {proveedor.Ruta.Id})");

            if (lisValorRuta.Count > 0)
            {
                valorLitro = lisValorRuta.OrderByDescending(v => v.Fecha).ToList()[0].Valor;
                reciboPago.TipoDefinicionValorLitro = "RUTA";
            }

            if (lisRecibos.Count > 0)
            {
                // The newest receipt by generation date supplies the price, even if that stored
                // price is zero.
                valorLitro = lisRecibos.OrderByDescending(r => r.FechaGenera).ToList()[0].ValorLitro;
                reciboPago.TipoDefinicionValorLitro = "RECIBO";
            }

            // With neither source giving a price, the result is 0 and the source is reported as
            // RUTA.
            if (valorLitro == 0)
                reciboPago.TipoDefinicionValorLitro = "RUTA";

            return valorLitro;
        }

        /// <summary>
        /// The value checks require ValorLitro and ValorTotal to be strictly positive, so a receipt
        /// whose deductions equal or exceed its gross value is rejected.
        /// </summary>
        public Comando Verificar()
        {
            var r = new Comando();
            if (Entidad == null) r.Validaciones.Add("La Entidad es Obligatoria.");
            if (Proveedor == null) r.Validaciones.Add("El Proveedor es Obligatorio.");
            if (FechaGenera.Year < 1991) r.Validaciones.Add("La Fecha de generacion es Obligatoria.");
            if (string.IsNullOrWhiteSpace(Estado)) r.Validaciones.Add("El Estado es Obligatorio.");
            if (PeriodoInicio.Year < 1991) r.Validaciones.Add("La Fecha de Inicio es Obligatoria.");
            if (PeriodoFin.Year < 1991) r.Validaciones.Add("La Fecha de Fin es Obligatoria.");
            if (ValorLitro <= 0) r.Validaciones.Add("El valor del litro debe ser mayor a 0.");
            if (ValorTotal <= 0) r.Validaciones.Add("El total a pagar debe ser mayor a 0.");

            return r;
        }
    }


}
