using AlveRen.Sql;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace AlveRen.Web
{
    /// <summary>
    /// Consultas y guardado contra el servicio web. Cada petición envía {"Data": base64(JSON)} y
    /// el servicio responde {"d": ...}.
    /// </summary>
    public static class WebQuery
    {
        public static string UrlGetData { get; set; }
        public static string UrlSetData { get; set; }
        public static string UrlMethods { get; set; }

        static readonly HttpClient Cliente = new HttpClient();

        class Respuesta { public string d { get; set; } }

        /// <summary>
        /// Filas de la tabla T (la tabla es el nombre de la clase) que cumplen el filtro SQL y, si
        /// se da entidadId, de esa entidad.
        /// </summary>
        public static List<T> GetWebList<T>(string filtro, string entidadId = null)
        {
            string json = Solicitar(UrlGetData + "GetWebList", new { Tabla = typeof(T).Name, Filtro = filtro, Entidad = entidadId });
            return JsonConvert.DeserializeObject<List<T>>(json) ?? new List<T>();
        }

        /// <summary>
        /// Inserta (sin Id) o actualiza (con Id) el objeto. Antes corre su Verificar(), si la clase
        /// lo tiene, y con mensajes no guarda. Un error del servicio o de la conexión vuelve como
        /// ErrorInterno.
        /// </summary>
        public static Comando SaveObject<T>(T objeto)
        {
            try
            {
                var verificar = objeto.GetType().GetMethod("Verificar", Type.EmptyTypes);
                if (verificar != null && verificar.ReturnType == typeof(Comando))
                {
                    var verificacion = (Comando)verificar.Invoke(objeto, null);
                    if (verificacion.TipoRespuesta != TipoRespuesta.Exito) return verificacion;
                }
                string json = Solicitar(UrlSetData, new { Tabla = objeto.GetType().Name, Objeto = objeto });
                return JsonConvert.DeserializeObject<Comando>(json);
            }
            catch (Exception ex)
            {
                return new Comando(ex.Message);
            }
        }

        /// <summary>Llama un método del servicio sin datos y devuelve su respuesta.</summary>
        public static T RequestMethod<T>(string metodo)
        {
            string d = Solicitar(UrlMethods + metodo, new { });
            return typeof(T) == typeof(string) ? (T)(object)d : JsonConvert.DeserializeObject<T>(d);
        }

        static string Solicitar(string url, object datos)
        {
            string cuerpo = HttpPost(url, new { Data = WebSecurity.Base64Encode(JsonConvert.SerializeObject(datos)) }, "application/json");
            return JsonConvert.DeserializeObject<Respuesta>(cuerpo).d;
        }

        /// <summary>
        /// Envía data (texto, o JSON del objeto) y devuelve el cuerpo de la respuesta. Una
        /// respuesta de error lanza una excepción con su texto.
        /// </summary>
        public static string HttpPost(string url, object data, string contentType)
        {
            string cuerpo = data as string ?? JsonConvert.SerializeObject(data);
            var respuesta = Task.Run(() => Cliente.PostAsync(url, new StringContent(cuerpo, Encoding.UTF8, contentType))).GetAwaiter().GetResult();
            string texto = respuesta.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            if (!respuesta.IsSuccessStatusCode)
                throw new HttpRequestException(string.IsNullOrWhiteSpace(texto) ? respuesta.ReasonPhrase : texto);
            return texto;
        }
    }
}
