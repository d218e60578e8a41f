/*
 * Describes a carrier's payment for one half-month period. It holds the base amount, the
 * withholdings, the other deductions and the total, and PagoTransportadorInput pairs the payment
 * with the installments to discount from it. The applied discounts are read back through a SQL
 * subquery that returns JSON. NombrePeriodo and NombrePago build display texts, and Verificar
 * collects validation messages in a new Comando.
 */
using AlveRen.Sql;

using System;
using System.Collections.Generic;

namespace MilkRoadModel
{
    /// <summary>
    /// Contenedor para insertar o modificar un pago
    /// </summary>
    public class PagoTransportadorInput
    {
        public PagoTransportador Pago { get; set; }

        public List<AnticipoDetalle> Descuentos { get; set; }
    } 
    public class PagoTransportador
    {
        [Campo("Id", true)]
        public string Id                    { get; set; }

        [Campo("Entidad", typeof(Entidad))]
        public Entidad Entidad              { get; set; }

        [Campo("Transportador", typeof(Usuario))]
        public Usuario Transportador        { get; set; }

        [Campo("FechaGenera")]
        public DateTime FechaGenera         { get; set; }

        [Campo("Estado")]
        public string Estado                { get; set; }

        [Campo("PeriodoInicio")]
        public DateTime PeriodoInicio       { get; set; }

        [Campo("PeriodoFin")]
        public DateTime PeriodoFin          { get; set; }

        [Campo("ValorBase")]
        public decimal ValorBase            { get; set; }

        [Campo("ValorRetFuente")]
        public decimal ValorRetFuente { get; set; }

        [Campo("ValorReteica")]
        public decimal ValorReteica { get; set; }

        [Campo("ValorOtrosDescuentos")]
        public decimal ValorOtrosDescuentos { get; set; }

        [Campo("ValorTotal")]
        public decimal ValorTotal           { get; set; }

        [Campo("CodigoPago")]
        public int CodigoPago               { get; set; }

        /// <summary>
        /// The subquery joins each discount to its installment and advance, keeps the rows whose
        /// Tipo is 'TRANSPORTADOR' and whose Valor equals this payment's Id, and returns them with
        /// FOR JSON PATH. Its column names match the properties of ReciboDescuentoResumen.
        /// </summary>
        [Campo("PagoDescuentos", SubConsulta = "(SELECT        rd.Id, rd.ValorAplicado, ad.NumeroCuota, a.Descripcion\r\n" +
                                                    "                                                    FROM            ReciboDescuento rd\r\n" +
                                                    "                                                    INNER JOIN      AnticipoDetalle ad ON rd.AnticipoDetalle = ad.Id\r\n" +
                                                    "                                                    INNER JOIN      Anticipo a ON ad.Anticipo = a.Id\r\n" +
                                                    "                                                    WHERE        (rd.Tipo = 'TRANSPORTADOR') AND (rd.Valor = PagoTransportador.Id)\r\n" +
                                                    "                                                    FOR JSON PATH)")]
        public List<ReciboDescuentoResumen> PagoDescuentos { get; set; }

        /// <summary>
        /// The name depends only on PeriodoInicio's month and on whether PeriodoFin falls on day
        /// 15.
        /// </summary>
        public string NombrePeriodo { get { return Periodo.GetNombrePeriodoQuincena(PeriodoInicio, PeriodoFin); } }

        /// <summary>
        /// A payment with no Id shows "No generado."; otherwise the code is padded to five digits,
        /// so 42 becomes "#00042", and longer codes are kept whole.
        /// </summary>
        public string NombrePago { get { return Id == null ? "No generado." : "#" + CodigoPago.ToString().PadLeft(5, '0'); } }

        /// <summary>
        /// Any date before 1991, including the unset DateTime default, counts as missing. A
        /// ValorTotal of zero passes, and only a negative total is rejected.
        /// </summary>
        public Comando Verificar()
        {
            Comando cmd = new Comando(null);

            if (Entidad == null) cmd.Validaciones.Add("La Entidad es Obligatoria.");
            if (Transportador == null) cmd.Validaciones.Add("El Transportador es Obligatorio.");
            if (FechaGenera.Year < 1991) cmd.Validaciones.Add("La Fecha de generación es Obligatoria.");
            if (string.IsNullOrWhiteSpace(Estado)) cmd.Validaciones.Add("El Estado es Obligatorio.");
            if (PeriodoInicio.Year < 1991) cmd.Validaciones.Add("La Fecha de Inicio es Obligatoria.");
            if (PeriodoFin.Year < 1991) cmd.Validaciones.Add("La Fecha de Fin es Obligatoria.");
            if (ValorTotal < 0) cmd.Validaciones.Add("El Total a pagar no puede ser negativo.");

            return cmd;
        }
    }

}
