/*
 * Splits a calendar year into half-month or monthly periods and converts any date into the bounds
 * of its half-month. GetPeriodosPorAño builds the periods for a whole year, and the other helpers
 * name a period or find its start and end for a single date. Every period end is computed the same
 * way, so periods built here and dates checked here agree on where the 15th and the month end
 * fall.
 */
using AlveRen.Sql;

using System;
using System.Collections.Generic;
using System.Linq;

namespace MilkRoadModel
{
    public enum TipoPeriodo
    {
        Quincena, Mes
    }
	public class Periodo
    {
        public DateTime FechaInicio { get; set; }

        public DateTime FechaFin    { get; set; }

        public string Nombre        { get; set; }

        public static List<Periodo> GetPeriodosPorAño(int año, TipoPeriodo tipoPeriodo = TipoPeriodo.Quincena, bool futuros = false)
        {
            List<Periodo> Periodos = new List<Periodo>();

            DateTime FechaActual = TimeHelper.GetServerDateTime();

            DateTime FechaInicio = new DateTime(año, 1, 1);

            DateTime FechaProceso = FechaInicio;

           
            // Each pass handles one month, starting at January 1 of the given year. Quincena
            // yields 24 periods and Mes yields 12, while any other enum value adds none.
            for (int i = 0; i < 12; i++)
            {
                if(tipoPeriodo == TipoPeriodo.Quincena)
                {
                    //Periodo Primera Quincena (Del 1 al 15 del mes)
                    Periodos.Add(new Periodo
                    {
                        FechaInicio = new DateTime(FechaProceso.Year, FechaProceso.Month, 1),
                        FechaFin = new DateTime(FechaProceso.Year, FechaProceso.Month, 15),
                        Nombre = FechaProceso.ToString("MMMM").ToUpper()+"-01",
                    });

                    //Periodo Segunda Quincena (Del 16 de al todo el mes)
                    Periodos.Add(new Periodo
                    {
                        FechaInicio = new DateTime(FechaProceso.Year, FechaProceso.Month, 16),
                        FechaFin = new DateTime(FechaProceso.Year, FechaProceso.Month, 1).AddMonths(1).AddDays(-1),
                        Nombre = FechaProceso.ToString("MMMM").ToUpper() + "-02",
                    });
                }
                else if (tipoPeriodo == TipoPeriodo.Mes)
                {
                    //Periodo del Mes
                    Periodos.Add(new Periodo
                    {
                        FechaInicio = new DateTime(FechaProceso.Year, FechaProceso.Month, 1),
                        FechaFin = new DateTime(FechaProceso.Year, FechaProceso.Month, 1).AddMonths(1).AddDays(-1),
                        Nombre = FechaProceso.ToString("MMMM").ToUpper(),
                    });
                }

                FechaProceso = FechaProceso.AddMonths(1);
            }

            // Without futuros, only periods that have started by today's date remain. A past year
            // keeps every period, the current year keeps those up to and including today's period,
            // and a future year returns an empty list.
            if (!futuros)
            {
                Periodos = Periodos.Where(p => p.FechaInicio <= FechaActual.Date).ToList();
            }

            return Periodos.OrderByDescending(d => d.FechaInicio.Date).ToList();
        }

        public static string GetNombrePeriodoQuincena(DateTime fechaInicio, DateTime fechaFin)
        {
            // Any end day other than 15, including a whole-month end, is named as the second half.
            if (fechaFin.Day == 15) return fechaInicio.ToString("MMMM").ToUpper() + "-01"; 

            return fechaInicio.ToString("MMMM").ToUpper() + "-02";
        }

        public static DateTime GetInicioPeriodoPorFecha(DateTime fecha)
        {
            if (fecha.Day <= 15) return new DateTime(fecha.Year, fecha.Month, 1);

            return new DateTime(fecha.Year, fecha.Month, 16);
        }

        /// <summary>
        /// A date on or before the 15th ends its period on the 15th; any later date ends on the
        /// month's last day, for example the 29th for February in a leap year.
        /// </summary>
        public static DateTime GetFinPeriodoPorFecha(DateTime fecha)
        {
            if (fecha.Day <= 15) return new DateTime(fecha.Year, fecha.Month, 15);

            return new DateTime(fecha.Year, fecha.Month, 1).AddMonths(1).AddDays(-1);
        }
    }
}
