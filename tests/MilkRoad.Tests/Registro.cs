/*
 * Test data helpers that save objects through BusinessService.Guardar and read the stored row back
 * through WebQuery, so callers get objects with the Ids the service assigned. Each helper filters
 * by a value that should be unique to the call, such as a name, login or code. When several rows
 * match, the helper returns the last one the query lists.
 */
using AlveRen.Sql;
using AlveRen.Web;
using MilkRoadModel;
using Xunit;

namespace MilkRoad.Tests
{
    /// <summary>Datos de prueba guardados con el propio BusinessService del modelo.</summary>
    static class Registro
    {
        /// <summary>
        /// Looked up again on every access, always the entity with Id 1.
        /// </summary>
        public static Entidad Entidad => WebQuery.GetWebList<Entidad>("Id = 1").Single();

        /// <summary>Guarda el objeto y devuelve la última fila que cumple el filtro.</summary>
        public static T Guardar<T>(T objeto, string filtro)
        {
            Assert.Equal(TipoRespuesta.Exito, BusinessService.Guardar(objeto).TipoRespuesta);
            // Last rather than Single, because some filters match several rows, such as a
            // supplier's collections or several prices for one route.
            return WebQuery.GetWebList<T>(filtro).Last();
        }

        public static Ruta Ruta(string nombre, Usuario transportador = null, Entidad entidad = null) =>
            Guardar(new Ruta { Entidad = entidad ?? Entidad, Nombre = nombre, TransportadorPorDefecto = transportador }, $"Nombre = '{nombre}'");

        /// <summary>
        /// The identification comes from the string hash of the names, which .NET randomizes per
        /// process, so it stays the same within a run but changes between runs.
        /// </summary>
        public static Proveedor Proveedor(Ruta ruta, string nombres) =>
            Guardar(new Proveedor
            {
                Entidad = ruta.Entidad, Ruta = ruta, Nombres = nombres, Apellidos = "Prueba",
                TipoIdentificacion = "CC", Identificacion = nombres.GetHashCode().ToString()
            }, $"Nombres = '{nombres}'");

        /// <summary>
        /// Login equals the name, which is why the readback filters by Login.
        /// </summary>
        public static Usuario Transportador(string nombre, bool activo = true, Entidad entidad = null) =>
            Guardar(new Usuario
            {
                Entidad = entidad ?? Entidad, Nombre = nombre, Login = nombre, Contraseña = Usuario.CifrarContraseña("clave"),
                Rol = "TRANSPORTADOR", Activo = activo, ModalidadPago = "LITROS", TarifaLitro = 100
            }, $"Login = '{nombre}'");

        /// <summary>
        /// Fecha is the registration time; FechaRecoleccion is the day checked against receipt
        /// periods.
        /// </summary>
        public static Recoleccion Recoleccion(Proveedor proveedor, DateTime dia, decimal litros) =>
            Guardar(new Recoleccion
            {
                Entidad = proveedor.Entidad, Proveedor = proveedor, Fecha = DateTime.Now,
                FechaRecoleccion = dia, CantidadLitros = litros, Estado = "CONFIRMADO"
            }, $"Proveedor = {proveedor.Id}");

        public static void Parametro(string codigo, string valor, DateTime fecha) =>
            Guardar(new Parametro { Entidad = Entidad, Codigo = codigo, Valor = valor, Fecha = fecha }, $"Codigo = '{codigo}'");
    }
}
