// Stand-in del servicio web de MilkRoad: crea la base, el esquema y el primer usuario cuando faltan.
using MilkRoadModel;
using Npgsql;

namespace MilkRoadService
{
    public static class Esquema
    {
        /// <summary>
        /// La conexión lee las fechas 'dd/MM/yyyy' con el día primero, como las escriben los
        /// filtros.
        /// </summary>
        public static string Conexion(string cadena) =>
            new NpgsqlConnectionStringBuilder(cadena) { Options = "-c DateStyle=ISO,DMY" }.ConnectionString;

        public static void Crear(string cadena)
        {
            var datosBase = new NpgsqlConnectionStringBuilder(cadena);
            string nombreBase = datosBase.Database;
            datosBase.Database = "postgres";
            using (var conexion = new NpgsqlConnection(datosBase.ConnectionString))
            {
                conexion.Open();
                var datos = new Datos(conexion);
                if (datos.Escalar("SELECT 1 FROM pg_database WHERE datname = @nombre", ("nombre", nombreBase)) == null)
                    datos.Escalar("CREATE DATABASE \"" + nombreBase.Replace("\"", "\"\"") + "\"");
            }

            using (var conexion = new NpgsqlConnection(Conexion(cadena)))
            {
                conexion.Open();
                var datos = new Datos(conexion);
                foreach (var tabla in Datos.Tablas())
                {
                    var columnas = Datos.Campos(tabla).Where(p => Datos.Campo(p).SubConsulta == null)
                        .Select(p => Datos.Campo(p).Nombre + " " + Datos.TipoColumna(tabla, p));
                    datos.Escalar("CREATE TABLE IF NOT EXISTS " + tabla.Name + " (" + string.Join(", ", columnas) + ")");
                }
                datos.Escalar("CREATE OR REPLACE FUNCTION isnull(anyelement, anyelement) RETURNS anyelement AS 'SELECT COALESCE($1, $2)' LANGUAGE sql IMMUTABLE");

                // Las contraseñas que una base anterior guardó en claro pasan a su hash.
                foreach (var usuario in datos.Listar(typeof(Usuario), "Contraseña NOT LIKE '$2%'").ToObject<List<Usuario>>())
                {
                    usuario.Contraseña = Usuario.CifrarContraseña(usuario.Contraseña);
                    datos.Guardar(usuario);
                }

                if (Convert.ToInt64(datos.Escalar("SELECT COUNT(*) FROM Usuario")) == 0)
                {
                    var entidad = new Entidad { Nombre = "MilkRoad" };
                    entidad.Id = datos.Guardar(entidad).ToString();
                    datos.Guardar(new Usuario
                    {
                        Entidad = entidad,
                        Nombre = "Administrador",
                        Login = "admin",
                        Contraseña = Usuario.CifrarContraseña("admin"),
                        Rol = "ADMINISTRADOR",
                        Activo = true
                    });
                }
            }
        }
    }
}
