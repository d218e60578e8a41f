/*
 * Sends save requests to the server's web-service methods and returns each reply as a Comando.
 * Every named operation goes through CallMethod, which serializes the payload to JSON with a
 * day-first date format, passes it through WebSecurity.Base64Encode, and posts it as the Data
 * field. The reply is read twice: first as the ASMX envelope, then its d string as a Comando with
 * the same date format. Guardar is the one exception and hands the object straight to
 * WebQuery.SaveObject.
 */
using AlveRen.Sql;
using AlveRen.Web;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MilkRoadModel
{
    public static class BusinessService
    {
        /// <summary>
        /// Shared by the request and the reply, so dates are written and read as day/month/year.
        /// </summary>
        static readonly JsonSerializerSettings JsonSettings =
            new JsonSerializerSettings { DateFormatString = "dd/MM/yyyy HH:mm:ss" };

        /// <summary>
        /// ASP.NET script services wrap a JSON result in a property named d; this class only exists
        /// to unwrap it.
        /// </summary>
        class AsmxWrapper { public string d { get; set; } }

        /// <summary>
        /// The URL is built from DataConec on every call, so it follows the current UrlWebService
        /// value whether or not SetConexion has run.
        /// </summary>
        static Comando CallMethod<T>(string methodName, T data)
        {
            var jsonStr = WebSecurity.Base64Encode(JsonConvert.SerializeObject(data, JsonSettings));
            var response = WebQuery.HttpPost(
                DataConec.UrlWebServiceMethods + methodName, new { Data = jsonStr }, "application/json");
            var wrapper = JsonConvert.DeserializeObject<AsmxWrapper>(response);
            return JsonConvert.DeserializeObject<Comando>(wrapper.d, JsonSettings);
        }

        public static Comando GuardarParametros(List<Parametro> parametros) =>
            CallMethod("GuardarParametros", parametros);

        /// <summary>
        /// Receipt and discount lines go in one request inside ReciboPagoInput, so the server
        /// receives them together.
        /// </summary>
        public static Comando GuardarReciboPagoConDescuentos(
            ReciboPago recibo, List<AnticipoDetalle> descuentos) =>
            CallMethod("GuardarReciboPagoConDescuentos",
                new ReciboPagoInput { Recibo = recibo, Descuentos = descuentos });

        public static Comando GuardarPagoTransportadorConDescuentos(
            PagoTransportador pago, List<AnticipoDetalle> descuentos) =>
            CallMethod("GuardarPagoTransportadorConDescuentos",
                new PagoTransportadorInput { Pago = pago, Descuentos = descuentos });

        public static Comando GuardarAnticipoConCuotas(
            Anticipo anticipo, List<AnticipoDetalle> cuotas) =>
            CallMethod("GuardarAnticipoConCuotas",
                new AnticipoInput { Anticipo = anticipo, Cuotas = cuotas });

        public static Comando GuardarValoresLitro(List<ValorLitro> valores) =>
            CallMethod("GuardarValoresLitro", valores);

        public static Comando GuardarJornadaRuta(JornadaRuta jornada) =>
            CallMethod("GuardarJornadaRuta", jornada);

        /// <summary>
        /// Skips CallMethod entirely, so no Base64 encoding and no server method name are involved.
        /// </summary>
        public static Comando Guardar<T>(T objeto) =>
            WebQuery.SaveObject(objeto);
    }
}
