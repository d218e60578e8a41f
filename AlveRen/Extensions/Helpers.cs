/*
 * Builds one culture from es-CO with a point for decimals and a comma for thousands, then sets it
 * on the calling thread and as the default for threads without their own culture.
 */
using System.Globalization;
using System.Threading;

namespace AlveRen.Extensions
{
    public static class Helpers
    {
        /// <summary>
        /// Español de Colombia con punto decimal y coma de miles, para el hilo actual y los
        /// nuevos.
        /// </summary>
        public static void SetCulture()
        {
            // The clone is needed because GetCultureInfo returns a read-only culture, and changing
            // its NumberFormat would throw.
            CultureInfo cultura = (CultureInfo)CultureInfo.GetCultureInfo("es-CO").Clone();
            // With these separators, 1234.5 formats as "1,234.5" for numbers, currency and percent
            // alike.
            cultura.NumberFormat.NumberDecimalSeparator = ".";
            cultura.NumberFormat.NumberGroupSeparator = ",";
            cultura.NumberFormat.CurrencyDecimalSeparator = ".";
            cultura.NumberFormat.CurrencyGroupSeparator = ",";
            cultura.NumberFormat.PercentDecimalSeparator = ".";
            cultura.NumberFormat.PercentGroupSeparator = ",";

            Thread.CurrentThread.CurrentCulture = cultura;
            Thread.CurrentThread.CurrentUICulture = cultura;
            // These defaults reach threads created later, while the two lines above set only the
            // current thread.
            CultureInfo.DefaultThreadCurrentCulture = cultura;
            CultureInfo.DefaultThreadCurrentUICulture = cultura;
        }
    }
}
