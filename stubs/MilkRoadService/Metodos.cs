// Stand-in del servicio web de MilkRoad: los métodos de Methods.asmx que llama BusinessService.
using AlveRen.Sql;

namespace MilkRoadService
{
    public static class Metodos
    {
        public static Comando Ejecutar(string metodo, string json, Datos datos)
        {
            switch (metodo)
            {
                default:
                    return new Comando("Método desconocido: " + metodo);
            }
        }
    }
}
