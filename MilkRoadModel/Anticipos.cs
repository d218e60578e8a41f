/*
 * Models cash advances (anticipos) that are split into installments. Anticipo holds the total and
 * the terms. AnticipoDetalle holds one installment. ReciboDescuento links an installment to the
 * record where part of it was applied. GenerarCuotasFijas builds the installment list from an
 * Anticipo, and AnticipoInput carries an Anticipo together with that list. Properties marked with
 * Campo map to stored fields, while the rest, such as display texts and selection flags, are
 * computed or filled in memory. Each Verificar only adds messages to the Validaciones list of a
 * new Comando and returns it.
 */
using AlveRen.Sql;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MilkRoadModel
{
    /// <summary>
    /// Contenedor de input para Nuevo o Modificar un anticipo
    /// </summary>
    public class AnticipoInput
    {
        public Anticipo Anticipo { get; set; }

        public List<AnticipoDetalle> Cuotas { get; set; }
    }

    public class Anticipo
    {
        [Campo("Id", true)]
        public string Id { get; set; }

        [Campo("Tipo")]
        public string Tipo { get; set; }

        [Campo("Valor")]
        public int Valor { get; set; }

        [Campo("FechaOtorgamiento")]
        public DateTime FechaOtorgamiento { get; set; }

        [Campo("ValorTotal")]
        public decimal ValorTotal { get; set; }

        [Campo("NumeroCuotas")]
        public int NumeroCuotas { get; set; }

        [Campo("TipoCuotas")]
        public string TipoCuotas { get; set; }

        [Campo("Descripcion")]
        public string Descripcion { get; set; }

        [Campo("Estado")]
        public string Estado { get; set; }

        [Campo("Entidad", typeof(Entidad))]
        public Entidad Entidad { get; set; }

        [Campo("FechaRegistro")]
        public DateTime FechaRegistro { get; set; }

        [Campo("UsuarioRegistro", typeof(Usuario))]
        public Usuario UsuarioRegistro { get; set; }
        /// <summary>
        /// NombreBeneficiario and CuotasPendientes carry no Campo attribute, so they are filled
        /// outside the field mapping.
        /// </summary>
        public string NombreBeneficiario { get; set; }
        public int CuotasPendientes { get; set; }
        /// <summary>
        /// Splits ValorTotal into NumeroCuotas installments of ValorTotal / NumeroCuotas rounded to
        /// two decimals, and the last installment takes the rounding difference so the sum equals
        /// ValorTotal exactly. For example, 100 in 3 installments gives 33.33, 33.33 and 33.34.
        /// </summary>
        public static List<AnticipoDetalle> GenerarCuotasFijas(Anticipo anticipo)
        {
            List<AnticipoDetalle> cuotas = new List<AnticipoDetalle>();
            // A zero or negative count returns an empty list, which also avoids a division by
            // zero.
            if (anticipo.NumeroCuotas <= 0) return cuotas;

            // Math.Round without a mode rounds midpoints to the even digit.
            decimal valorCuota = Math.Round(anticipo.ValorTotal / anticipo.NumeroCuotas, 2);
            decimal totalAsignado = 0;

            for (int i = 1; i <= anticipo.NumeroCuotas; i++)
            {
                // totalAsignado holds the sum of the earlier installments, so the last installment
                // is exactly the remainder.
                decimal valor = (i == anticipo.NumeroCuotas)
                    ? anticipo.ValorTotal - totalAsignado  // Ajuste de redondeo en última cuota
                    : valorCuota;

                totalAsignado += valor;

                // Every installment points to the same Anticipo instance. Valor and ValorOriginal
                // start equal, so a new installment has no accumulated amount.
                cuotas.Add(new AnticipoDetalle
                {
                    Anticipo = anticipo,
                    NumeroCuota = i,
                    Valor = valor,
                    ValorOriginal = valor,
                    Estado = "PENDIENTE"
                });
            }

            return cuotas;
        }

        /// <summary>
        /// Adds one message per missing or invalid field. A FechaOtorgamiento before 1991,
        /// including the unset DateTime default, counts as missing.
        /// </summary>
        public Comando Verificar()
        {
            Comando cmd = new Comando(null);

            if (string.IsNullOrWhiteSpace(Tipo)) cmd.Validaciones.Add("El Tipo es Obligatorio.");
            if (Valor <= 0) cmd.Validaciones.Add("El Beneficiario es Obligatorio.");
            if (FechaOtorgamiento.Year < 1991) cmd.Validaciones.Add("La Fecha de Otorgamiento es Obligatoria.");
            if (ValorTotal <= 0) cmd.Validaciones.Add("El Valor Total debe ser mayor a 0.");
            if (NumeroCuotas <= 0) cmd.Validaciones.Add("El Número de Cuotas debe ser mayor a 0.");
            if (string.IsNullOrWhiteSpace(TipoCuotas)) cmd.Validaciones.Add("El Tipo de Cuotas es Obligatorio.");

            return cmd;
        }

    }
    public class AnticipoDetalle
    {
        [Campo("Id", true)]
        public string Id { get; set; }

        [Campo("Anticipo", typeof(Anticipo))]
        public Anticipo Anticipo { get; set; }

        [Campo("NumeroCuota")]
        public int NumeroCuota { get; set; }

        [Campo("Valor")]
        public decimal Valor { get; set; }

        [Campo("ValorOriginal")]
        public decimal? ValorOriginal { get; set; }

        [Campo("Estado")]
        public string Estado { get; set; }

        [Campo("FechaPago")]
        public DateTime? FechaPago { get; set; }
        
        public bool Seleccionado { get; set; }

        /// <summary>
        /// Valor aplicado al pago
        /// </summary>
        public decimal ValorAplicado { get; set; }

        /// <summary>
        /// Texto descriptivo del estado del pago, incluyendo fecha si fue pagado
        /// </summary>
        public string ResumenPago
        {
            get
            {
                // Only a paid installment that has a payment date shows "Pagado" followed by the
                // day/month/year. Any other case returns Estado unchanged, which may be null.
                if (Estado == "PAGADO" && FechaPago.HasValue)
                    return "Pagado " + FechaPago.Value.ToString("dd/MM/yyyy");
                return Estado;
            }
        }

        /// <summary>
        /// Indica si esta cuota incluye acumulado de una cuota anterior
        /// </summary>
        public bool TieneAcumulado => ValorOriginal.HasValue && Valor > ValorOriginal.Value;

        /// <summary>
        /// Valor del acumulado = Valor actual - ValorOriginal
        /// </summary>
        public decimal Acumulado => TieneAcumulado ? Valor - ValorOriginal.Value : 0;

        /// <summary>
        /// Texto descriptivo del acumulado para mostrar en el recibo
        /// </summary>
        public string AcumuladoTexto => TieneAcumulado
            ? $"Incluye {Acumulado.ToString("$#,##0.00")} acumulado de una cuota anterior"
            : null;

        /// <summary>
        /// An installment with a null Anticipo, a non-positive number or value, or a blank Estado
        /// gets one message for each problem.
        /// </summary>
        public Comando Verificar()
        {
            Comando cmd = new Comando(null);

            if (Anticipo == null) cmd.Validaciones.Add("El Anticipo es Obligatorio.");
            if (NumeroCuota <= 0) cmd.Validaciones.Add("El Número de Cuota es inválido.");
            if (Valor <= 0) cmd.Validaciones.Add("El Valor de la Cuota debe ser mayor a 0.");
            if (string.IsNullOrWhiteSpace(Estado)) cmd.Validaciones.Add("El Estado es Obligatorio.");

            return cmd;
        }
    }

    /// <summary>
    /// Tipo and Valor together point to the record that absorbed the discount. PagoTransportador's
    /// subquery reads rows with Tipo 'TRANSPORTADOR' whose Valor equals the payment's Id.
    /// </summary>
    public class ReciboDescuento
    {
        [Campo("Id", true)]
        public string Id { get; set; }

        [Campo("Tipo")]
        public string Tipo { get; set; }

        [Campo("Valor")]
        public int Valor { get; set; }

        [Campo("AnticipoDetalle", typeof(AnticipoDetalle))]
        public AnticipoDetalle AnticipoDetalle { get; set; }

        [Campo("ValorAplicado")]
        public decimal ValorAplicado { get; set; }
    }

    /// <summary>
    /// Flattened read of a ReciboDescuento that adds the installment number and the advance
    /// description. Its properties match the columns selected by PagoTransportador.PagoDescuentos.
    /// </summary>
    public class ReciboDescuentoResumen
    {
        public string Id { get; set; }

        public decimal ValorAplicado { get; set; }

        public int NumeroCuota { get; set; }

        public string Descripcion { get; set; }

        /// <summary>
        /// NumeroCuota 2 with Descripcion "Prestamo" yields "Cuota #2 — Prestamo".
        /// </summary>
        public string Texto { get { return "Cuota #" + NumeroCuota.ToString() + " — " + Descripcion; } }
    }
}
