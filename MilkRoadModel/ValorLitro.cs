/*
 * Stores the price per liter set for a route on a date. EstadoRecibo and NoPuedeEditar are
 * in-memory values with no Campo mapping, and Verificar collects its messages in a new Comando.
 */
using AlveRen.Sql;

using System;

namespace MilkRoadModel
{
    public class ValorLitro
    {
        [Campo("Id", true)]
        public string Id                    { get; set; }

        [Campo("Ruta", typeof(Ruta))]
        public Ruta Ruta                    { get; set; }

        [Campo("Fecha")]
        public DateTime Fecha               { get; set; }

        [Campo("Valor")]
        public decimal Valor               { get; set; }

        public string EstadoRecibo { get; set; }
        public bool NoPuedeEditar { get; set; }

        /// <summary>
        /// The route is required, a date before 1991 counts as missing, and the price must be
        /// greater than zero.
        /// </summary>
        public Comando Verificar()
        {
            Comando cmd = new Comando(null);

            if (Ruta == null) cmd.Validaciones.Add("La Ruta es Obligatoria.");
            if (Fecha.Year < 1991) cmd.Validaciones.Add("La Fecha es Obligatoria.");
            if (Valor <= 0) cmd.Validaciones.Add("El Valor del litro, debe ser mayor a '0'.");

            return cmd;
        }
    }
}
