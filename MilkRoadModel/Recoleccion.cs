/*
 * Represents one pickup of milk from a supplier, with who collected it, when and how many liters,
 * plus the receipt that later covers it. The text properties format liters and the date for
 * display using the current culture. Verificar collects every validation message into one Comando.
 */
using AlveRen.Extensions;
using AlveRen.Sql;
using AlveRen.Web;
using Newtonsoft.Json;
using System;

namespace MilkRoadModel
{
    public class Recoleccion
    {
        [Campo("Id", true)] public string Id { get; set; }
        [Campo("ReciboPago", typeof(ReciboPago))] public ReciboPago ReciboPago { get; set; }
        [Campo("Entidad", typeof(Entidad))] public Entidad Entidad { get; set; }
        [Campo("Transportador", typeof(Usuario))] public Usuario Transportador { get; set; }
        [Campo("Responsable", typeof(Usuario))] public Usuario Responsable { get; set; }
        [Campo("Proveedor", typeof(Proveedor))] public Proveedor Proveedor { get; set; }
        [Campo("Fecha")] public DateTime Fecha { get; set; }
        [Campo("FechaRecoleccion")] public DateTime FechaRecoleccion { get; set; }
        [Campo("CantidadLitros")] public decimal CantidadLitros { get; set; }
        [Campo("Estado")] public string Estado { get; set; }


        /// <summary>
        /// Uses the current culture's separators; under an English culture 1234.5 reads "1,234.50
        /// litros".
        /// </summary>
        public string CantidadLitrosText { get { return CantidadLitros.ToString("#,##0.00") + " litros"; } }

        /// <summary>
        /// Day and month names come from the current culture, so the same date prints in whatever
        /// language that culture uses.
        /// </summary>
        public string FechaRecoleccionTextoDia { get { return FechaRecoleccion.ToString("dddd").Capitalize() + " " + FechaRecoleccion.Day + " de " + FechaRecoleccion.ToString("MMMM").Capitalize(); } }

        public Comando Verificar()
        {
            var r = new Comando();
            if (Entidad == null) r.Validaciones.Add("La Entidad es Obligatoria.");
            if (Proveedor == null) r.Validaciones.Add("El Proveedor es Obligatorio.");
            if (FechaRecoleccion.Year < 1991) r.Validaciones.Add("La Fecha de Recolección es Obligatoria.");
            // The liters check applies only to records with no Id yet, so an existing record can
            // be saved with zero liters.
            if (string.IsNullOrWhiteSpace(Id) && CantidadLitros <= 0) r.Validaciones.Add("La Cantidad de litros es invalida, debe ser mayor a '0'.");
            if (string.IsNullOrWhiteSpace(Estado)) r.Validaciones.Add("El Estado es Obligatorio.");
            return r;
        }
    }
}
