/*
 * Records one collection run: a route on a given date, with its transporter and the user who
 * registered it. Verificar gathers every missing-field message into a Comando rather than stopping
 * at the first one.
 */
using AlveRen.Sql;
using AlveRen.Web;
using Newtonsoft.Json;
using System;

namespace MilkRoadModel
{
    public class JornadaRuta
    {
        [Campo("Id", true)]                                    public string Id { get; set; }
        [Campo("Entidad", typeof(Entidad))]                  public Entidad Entidad { get; set; }
        [Campo("Ruta", typeof(Ruta))]                        public Ruta Ruta { get; set; }
        [Campo("Fecha")]                                       public DateTime Fecha { get; set; }
        [Campo("Transportador", typeof(Usuario))]            public Usuario Transportador { get; set; }
        [Campo("FechaRegistro")]                               public DateTime FechaRegistro { get; set; }
        [Campo("UsuarioRegistro", typeof(Usuario))]          public Usuario UsuarioRegistro { get; set; }

        public Comando Verificar()
        {
            var r = new Comando();
            if (Entidad == null) r.Validaciones.Add("La Entidad es Obligatoria.");
            if (Ruta == null) r.Validaciones.Add("La Ruta es Obligatoria.");
            if (Transportador == null) r.Validaciones.Add("El Transportador es Obligatorio.");
            // An unset DateTime has year 1, so any year before 1991 is treated as no date entered.
            if (Fecha.Year < 1991) r.Validaciones.Add("La Fecha es Obligatoria.");
            return r;
        }
    }
}
