/*
 * Builds lists of recent days, each with a display name, counting back from the server time that
 * TimeHelper returns. Both list builders name every day through GetNombreDia against that same
 * instant and return the days newest first.
 */
using AlveRen.Extensions;
using AlveRen.Sql;

using System;
using System.Collections.Generic;
using System.Linq;

namespace MilkRoadModel
{
	public class Dia
	{
        public DateTime Fecha { get; set; }

        public string Nombre { get; set; }

        public static string GetNombreDia(DateTime Fecha, DateTime FechaActual)
        {
            string Nombre = "";

            // Only the date part is compared, so any time on the current day gives "Hoy" and any
            // time on the previous day gives "Ayer". Every other date, including future ones, gets
            // its weekday name in the current culture.
            if (Fecha.Date == FechaActual.Date) Nombre = "Hoy";
            else if (Fecha.Date == FechaActual.Date.AddDays(-1)) Nombre = "Ayer";
            else
            {
                Nombre = Fecha.ToString("dddd").Capitalize();
            }

            return Nombre;
        }
        
        public static List<Dia> GetDiasEstaQuincena(bool futuros = false, int cantDays = 0)
        {
            List<Dia> Dias = new List<Dia>();
            DateTime FechaActual = TimeHelper.GetServerDateTime();
            
            DateTime FechaInicio;
            DateTime FechaFin;
            // Days 1–15 form the first half of the month and days 16 up to the last day form the
            // second.
            if (FechaActual.Day <= 15)
            {
                FechaInicio = new DateTime(FechaActual.Year, FechaActual.Month, 1);
                FechaFin = new DateTime(FechaActual.Year, FechaActual.Month, 15);
            }
            else
            {
                FechaInicio = new DateTime(FechaActual.Year, FechaActual.Month, 16);
                // Going to the first of the next month and back one day gives the month's last
                // day, whether that is the 28th, 29th, 30th or 31st.
                FechaFin = new DateTime(FechaActual.Year, FechaActual.Month, 1).AddMonths(1).AddDays(-1);
            }

            DateTime fi = FechaFin;

            // Without futuros the walk starts at the current instant, time included, so no later
            // day of the half-month is listed.
            if (!futuros) fi = FechaActual;

            // Compared by date, so the first day of the half-month is listed too, whether fi
            // starts at midnight of the period end or at today's time.
            while (fi.Date >= FechaInicio)
            {
                // A positive cantDays keeps only the first cantDays days of the backward walk,
                // which are the latest ones. For example, on the 20th with cantDays 3 it keeps the
                // 20th, 19th and 18th.
                if (cantDays <= 0 || Dias.Count < cantDays)
                {
                    Dias.Add(new Dia()
                    {
                        Fecha = fi,
                        Nombre = GetNombreDia(fi, FechaActual),
                    });
                }

                fi = fi.AddDays(-1);
            }

            return Dias.OrderByDescending(d => d.Fecha.Date).ToList();
        }

        public static List<Dia> GetUltimosNDias(int cantDays)
        {
            List<Dia> Dias = new List<Dia>();
            DateTime FechaActual = TimeHelper.GetServerDateTime();

            DateTime Fecha = FechaActual;
            // A zero or negative cantDays returns an empty list. The count starts at today and can
            // cross half-month or month boundaries.
            for(int i = 0; i < cantDays; i++)
            {
                Dias.Add(new Dia
                {
                    Fecha = Fecha,
                    Nombre = GetNombreDia(Fecha, FechaActual)
                });

                Fecha = Fecha.AddDays(-1);
            }

            return Dias.OrderByDescending(d => d.Fecha.Date).ToList();
        }
    }
}
