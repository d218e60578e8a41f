/*
 * Gets the server's date and time through a web method and falls back to the local clock on any
 * failure, including text that cannot be parsed.
 */
using System;
using AlveRen.Web;

namespace MilkRoadModel
{
    public static class TimeHelper
    {
        /// <summary>Obtiene la fecha y hora del servidor. Fallback a local si no hay conexión.</summary>
        public static DateTime GetServerDateTime()
        {
            try
            {
                // DateTime.Parse reads the reply using the current culture's date format.
                var response = WebQuery.RequestMethod<string>("GetServerDateTime");
                return DateTime.Parse(response);
            }
            catch { return DateTime.Now; }
        }
    }
}
