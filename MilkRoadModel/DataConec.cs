/*
 * Holds the application's fixed names and the server address, and derives the three service
 * endpoints from it over HTTPS. SetConexion copies those endpoints into WebQuery, so a later
 * change to UrlWebService only reaches WebQuery once SetConexion is called again.
 */
using AlveRen.Web;

namespace MilkRoadModel
{
    public class DataConec
    {
        public const string NombreApp = "MilkRoad";
        public const string NombreAppCode = "MilkRoadApp";
        public const string DescripcionApp = "Sistema para la gestión de recolección de leche.";

        public static string LocalVersion = "0.0.0.0";

        public static string UrlBase = "service.example";
        /// <summary>
        /// Copied from UrlBase once, when the type is initialized, so later changes to UrlBase do
        /// not move it.
        /// </summary>
        public static string UrlWebService = UrlBase;
        /// <summary>
        /// Recomputed on each read, for example GetData.asmx under the current host.
        /// </summary>
        public static string UrlWebServiceGetData { get { return "https://" + UrlWebService + "/GetData.asmx/"; } }
        public static string UrlWebServiceSetData { get { return "https://" + UrlWebService + "/SetData.ashx"; } }
        public static string UrlWebServiceMethods { get { return "https://" + UrlWebService + "/Methods.asmx/"; } }
        public static void SetConexion() { WebQuery.UrlGetData = UrlWebServiceGetData; WebQuery.UrlSetData = UrlWebServiceSetData; WebQuery.UrlMethods = UrlWebServiceMethods; }
    }

}
