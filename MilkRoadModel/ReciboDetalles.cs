/*
 * Links one collection record to the payment receipt that covers it.
 */
using AlveRen.Sql;
using AlveRen.Web;
using Newtonsoft.Json;

namespace MilkRoadModel
{
    public class ReciboDetalles
    {
        [Campo("Id", true)] public string Id { get; set; }
        [Campo("ReciboPago", typeof(ReciboPago))] public ReciboPago ReciboPago { get; set; }
        [Campo("Recoleccion", typeof(Recoleccion))] public Recoleccion Recoleccion { get; set; }
    }
}
