/*
 * Defines the organization record that other records point to through their Entidad field, with
 * its name, slogan, logo, identification and two auxiliary data columns.
 */
using AlveRen.Sql;
using AlveRen.Web;

namespace MilkRoadModel
{
    public class Entidad
    {
        [Campo("Id", true)]
        public string Id { get; set; }
        [Campo("Nombre")]
        public string Nombre { get; set; }
        [Campo("Eslogan")]
        public string Eslogan { get; set; }
        [Campo("Logo")]
        public string Logo { get; set; }
        [Campo("DatosAux1")]
        public string DatosAux1 { get; set; }
        [Campo("DatosAux2")]
        public string DatosAux2 { get; set; }
        [Campo("Identificacion")]
        public string Identificacion { get; set; }
    }


}
