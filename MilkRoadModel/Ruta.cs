/*
 * Defines a collection route belonging to an entity, with an optional default carrier and a
 * supplier count computed by a SQL subquery. Verificar collects the missing-field messages in a
 * new Comando.
 */
using AlveRen.Sql;


namespace MilkRoadModel
{
    public class Ruta
    {
        [Campo("Id", true)]
        public string Id                    { get; set; }
        
        [Campo("Entidad", typeof(Entidad))]
        public Entidad Entidad              { get; set; }

        [Campo("Nombre")]
        public string Nombre                { get; set; }

        [Campo("TransportadorPorDefecto", typeof(Usuario))]
        public Usuario TransportadorPorDefecto { get; set; }

        /// <summary>
        /// The count is read from the Proveedor rows whose Ruta equals this route's Id; it is not a
        /// stored column of the route.
        /// </summary>
        [Campo("CantidadProveedores", SubConsulta = "(SELECT COUNT(*) FROM Proveedor WHERE (Proveedor.Ruta = Ruta.Id))")]
        public int CantidadProveedores { get; set; }

        /// <summary>
        /// Seleccionado has no Campo attribute, so it is only an in-memory flag.
        /// </summary>
        public bool Seleccionado { get; set; }

        /// <summary>
        /// Three suppliers give "3 Proveedores".
        /// </summary>
        public string CantidadProveedoresText { get { return CantidadProveedores.ToString() + " Proveedores"; } }

        public Comando Verificar()
        {
            Comando cmd = new Comando(null);

            if (Entidad == null) cmd.Validaciones.Add("La Entidad es Obligatoria.");
            if (string.IsNullOrWhiteSpace(Nombre)) cmd.Validaciones.Add("El Nombre de la Ruta es Obligatorio.");

            return cmd;
        }
    }
}
