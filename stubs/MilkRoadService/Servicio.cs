// Stand-in del servicio web de MilkRoad: las URL que arma el modelo (GetData.asmx, SetData.ashx,
// Methods.asmx) sobre PostgreSQL.
using System.Text;
using AlveRen.Sql;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;

namespace MilkRoadService
{
    public static class Servicio
    {
        /// <summary>Fechas como las escribe BusinessService.</summary>
        public static readonly JsonSerializerSettings JsonMetodos =
            new JsonSerializerSettings { DateFormatString = "dd/MM/yyyy HH:mm:ss" };

        /// <summary>Cuerpo de cada petición: JSON en base64.</summary>
        public class Entrada { public string Data { get; set; } }

        public static WebApplication Crear(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            string cadena = builder.Configuration.GetConnectionString("MilkRoad");
            Esquema.Crear(cadena);
            cadena = Esquema.Conexion(cadena);

            var app = builder.Build();

            app.MapPost("/GetData.asmx/GetWebList", (Entrada entrada) =>
            {
                try
                {
                    var consulta = Leer(entrada);
                    using var conexion = Abrir(cadena);
                    var filas = new Datos(conexion).Listar(Datos.Tabla((string)consulta["Tabla"]),
                        (string)consulta["Filtro"], (string)consulta["Entidad"]);
                    return Respuesta(filas.ToString(Formatting.None));
                }
                catch (Exception ex)
                {
                    return Results.Text(ex.Message, statusCode: 500);
                }
            });

            app.MapPost("/SetData.ashx", (Entrada entrada) => Ejecutar(cadena, datos =>
            {
                var guardar = Leer(entrada);
                var objeto = guardar["Objeto"].ToObject(Datos.Tabla((string)guardar["Tabla"]));
                datos.Guardar(objeto);
                return new Comando();
            }));

            app.MapPost("/Methods.asmx/{metodo}", (string metodo, Entrada entrada) =>
            {
                if (metodo == "GetServerDateTime")
                    return Respuesta(DateTime.Now.ToString("s"));
                return Ejecutar(cadena, datos => Metodos.Ejecutar(metodo,
                    Encoding.UTF8.GetString(Convert.FromBase64String(entrada.Data)), datos));
            });

            return app;
        }

        static JObject Leer(Entrada entrada) =>
            JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(entrada.Data)));

        static NpgsqlConnection Abrir(string cadena)
        {
            var conexion = new NpgsqlConnection(cadena);
            conexion.Open();
            return conexion;
        }

        static IResult Respuesta(string d) =>
            Results.Content(JsonConvert.SerializeObject(new { d }), "application/json");

        /// <summary>
        /// Corre la operación en una transacción: se confirma solo si responde Exito; un error de la
        /// base vuelve como ErrorInterno con su mensaje.
        /// </summary>
        static IResult Ejecutar(string cadena, Func<Datos, Comando> operacion)
        {
            Comando comando;
            try
            {
                using var conexion = Abrir(cadena);
                using var transaccion = conexion.BeginTransaction();
                comando = operacion(new Datos(conexion, transaccion));
                if (comando.TipoRespuesta == TipoRespuesta.Exito) transaccion.Commit();
            }
            catch (Exception ex)
            {
                comando = new Comando(ex.Message);
            }
            return Respuesta(JsonConvert.SerializeObject(comando));
        }
    }
}
