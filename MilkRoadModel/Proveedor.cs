/*
 * Describes a milk supplier on a route, with identity, contact and location fields, and derives
 * display strings from them. RecoleccionDia and ReciboPagoPeriodo are left out of JSON and only
 * hold what the calling code attaches for the current day or period; the status and flag
 * properties read those links. TipoDocumento supplies the fixed list of identity-document types.
 */
using AlveRen.Extensions;
using AlveRen.Sql;
using AlveRen.Web;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MilkRoadModel
{
    public class Proveedor
    {
        [Campo("Id", true)] public string Id { get; set; }
        [Campo("Entidad", typeof(Entidad))] public Entidad Entidad { get; set; }
        [Campo("Ruta", typeof(Ruta))] public Ruta Ruta { get; set; }
        [Campo("Nombres")] public string Nombres { get; set; }
        [Campo("Apellidos")] public string Apellidos { get; set; }
        [Campo("Alias")] public string Alias { get; set; }
        [Campo("Identificacion")] public string Identificacion { get; set; }
        [Campo("TipoIdentificacion")] public string TipoIdentificacion { get; set; }
        [Campo("Telefono")] public string Telefono { get; set; }
        [Campo("Direccion")] public string Direccion { get; set; }
        [Campo("GpsLatitude")] public string GpsLatitude { get; set; }
        [Campo("GpsLongitude")] public string GpsLongitude { get; set; }
        [Campo("NombrePredio")] public string NombrePredio { get; set; }
        [Campo("Latitud")] public decimal? Latitud { get; set; }
        [Campo("Longitud")] public decimal? Longitud { get; set; }
        [Campo("Correo")] public string Correo { get; set; }
        /// <summary>
        /// Left out of serialization, so it is never sent to or read from the server and stays null
        /// until the caller fills it.
        /// </summary>
        [JsonIgnore]
        public Recoleccion RecoleccionDia { get; set; }

        public bool TieneRecoleccionDia { get { return RecoleccionDia != null; } }

        [JsonIgnore]
        public ReciboPago ReciboPagoPeriodo { get; set; }

        /// <summary>
        /// With no receipt attached for the period this reports PENDIENTE; otherwise it shows the
        /// receipt's own Estado as it is.
        /// </summary>
        public string EstadoPago
        {
            get
            {
                if (ReciboPagoPeriodo == null)
                    return "PENDIENTE";

                return ReciboPagoPeriodo.Estado;
            }
        }

        /// <summary>
        /// Returns null when Nombres is blank, even if Apellidos is filled in; a null Apellidos
        /// leaves a trailing space, as in "Ana ".
        /// </summary>
        public string NombreCompleto { get { if (!string.IsNullOrWhiteSpace(Nombres)) return Nombres + " " + Apellidos; else return null; } }
        /// <summary>
        /// Adds the alias in parentheses only when one exists, for example "Ana Ruiz (La Vega)",
        /// and is null whenever NombreCompleto is.
        /// </summary>
        public string NombreCompletoAlias { get { if (!string.IsNullOrWhiteSpace(NombreCompleto)) return NombreCompleto + (!string.IsNullOrWhiteSpace(Alias) ? " (" + Alias + ")" : ""); else return null; } }
        /// <summary>
        /// Null when the document type is blank; otherwise the type followed by the number, for
        /// example "CC 123".
        /// </summary>
        public string IdentificacionCompleta { get { if (!string.IsNullOrWhiteSpace(TipoIdentificacion)) return TipoIdentificacion + " " + Identificacion; else return null; } }

        /// <summary>
        /// All checks run and each failure adds its own message, so one call reports every missing
        /// field.
        /// </summary>
        public Comando Verificar()
        {
            var r = new Comando();
            if (Entidad == null) r.Validaciones.Add("La Entidad es Obligatoria.");
            if (Ruta == null) r.Validaciones.Add("La Ruta es Obligatoria.");
            if (string.IsNullOrWhiteSpace(TipoIdentificacion)) r.Validaciones.Add("El Tipo de Documento es Obligatorio.");
            if (string.IsNullOrWhiteSpace(Identificacion)) r.Validaciones.Add("El Numero de Documento es Obligatorio.");
            if (string.IsNullOrWhiteSpace(Nombres)) r.Validaciones.Add("El Nombre del Proveedor Obligatorio.");
            if (string.IsNullOrWhiteSpace(Apellidos)) r.Validaciones.Add("El Apellido del Proveedor Obligatorio.");
            return r;
        }

    }

    public class TipoDocumento
    {
        public string Id { get; set; }
        public string Nombre { get; set; }

        /// <summary>
        /// Builds a new list on every call, so a caller may change what it gets back without
        /// affecting later calls.
        /// </summary>
        public static List<TipoDocumento> GetTiposDocumento()
        {
            var lista = new List<TipoDocumento>();

            lista.Add(new TipoDocumento { Id = "CC", Nombre = "Cédula de Ciudadanía" });
            lista.Add(new TipoDocumento { Id = "CE", Nombre = "Cédula de Exranjeria" });
            lista.Add(new TipoDocumento { Id = "NT", Nombre = "Numero de Identificación Tributario (NIT)" });

            return lista;
        }
    }
}
