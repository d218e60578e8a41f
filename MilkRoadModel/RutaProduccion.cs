/*
 * Records the liters of milk produced on a route on a given date, with the person responsible and
 * a separate Fecha field. Verificar collects its messages in a new Comando.
 */
using AlveRen.Sql;

using System;

namespace MilkRoadModel
{
    public class RutaProduccion
    {
        [Campo("Id", true)]
        public string Id                    { get; set; }

        [Campo("Ruta", typeof(Ruta))]
        public Ruta Ruta                    { get; set; }

        [Campo("Responsable", typeof(Usuario))]
        public Usuario Responsable          { get; set; }

        [Campo("CantidadLitros")]
        public decimal CantidadLitros       { get; set; }

        [Campo("FechaProduccion")]
        public DateTime FechaProduccion     { get; set; }

        [Campo("Fecha")]
        public DateTime Fecha               { get; set; }

        /// <summary>
        /// Only Ruta, FechaProduccion and CantidadLitros are checked. Responsable and Fecha are
        /// not, and a FechaProduccion before 1991 counts as missing.
        /// </summary>
        public Comando Verificar()
        {
            Comando cmd = new Comando(null);

            if (Ruta == null) cmd.Validaciones.Add("La Ruta es Obligatoria.");
            if (FechaProduccion.Year < 1991) cmd.Validaciones.Add("La Fecha de Producción es Obligatoria.");
            // A liter amount of zero or less is rejected.
            if (CantidadLitros <= 0) cmd.Validaciones.Add("La Cantidad de litros es invalida, debe ser mayor a '0'.");
            
            return cmd;
        }
    }
}
