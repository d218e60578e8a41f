/*
 * Encodes text as UTF-8 bytes and returns those bytes as a Base64 string.
 */
using System;
using System.Text;

namespace AlveRen.Web
{
    public static class WebSecurity
    {
        public static string Base64Encode(string texto)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(texto));
        }
    }
}
