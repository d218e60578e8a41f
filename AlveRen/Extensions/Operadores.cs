using System.Text.RegularExpressions;

namespace AlveRen.Extensions
{
    public static class Operadores
    {
        /// <summary>Pone en mayúscula la primera letra de cada palabra: "lunes 3" da "Lunes 3".</summary>
        public static string Capitalize(this string texto)
        {
            if (string.IsNullOrEmpty(texto)) return texto;
            return Regex.Replace(texto, @"(^|\s)(\w)", m => m.Groups[1].Value + m.Groups[2].Value.ToUpper());
        }

        /// <summary>Texto como se guarda: sin espacios a los lados y sin espacios repetidos.</summary>
        public static string ToTextDatabase(this string texto)
        {
            if (texto == null) return null;
            return Regex.Replace(texto.Trim(), @"\s{2,}", " ");
        }
    }
}
