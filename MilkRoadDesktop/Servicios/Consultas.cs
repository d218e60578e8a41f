/*
 * Builds SQL-style filter strings for each list the desktop client reads, and passes each one to
 * WebQuery.GetWebList. The second argument is the current user's entity id, or null where the
 * filter reaches the entity through a subquery or not at all. Every method is stateless and
 * returns the list as received, except the login query, which also filters in memory. Text values
 * go through Texto before being placed inside quotes, while ids and codes are inserted as they
 * arrive. Dates are written with the dd/MM/yyyy format.
 */
using AlveRen.Sql;
using AlveRen.Web;
using MilkRoadModel;
using System;
using System.Collections.Generic;

namespace MilkRoadDesktop.Servicios
{
    public static class Consultas
    {
        #region Entidad

        /// <summary>
        /// Read from Sesion on every access rather than cached, so methods using it need
        /// Sesion.UsuarioActual set and always see the current user's entity.
        /// </summary>
        private static string EntidadId => Sesion.UsuarioActual.Entidad.Id;

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted literal, e.g. O'Neil
        /// becomes O''Neil; null stays null, and an interpolated null adds no text, giving ''.
        /// </summary>
        private static string Texto(string valor) => valor?.Replace("'", "''");

        #endregion

        #region Rutas y Transportadores

        /// <summary>
        /// A null filter asks for every route of the current entity.
        /// </summary>
        public static List<Ruta> GetRutas() => WebQuery.GetWebList<Ruta>(null, EntidadId);

        public static List<Usuario> GetTransportadores() =>
            WebQuery.GetWebList<Usuario>($"(Rol = 'TRANSPORTADOR')", EntidadId);

        public static List<Usuario> GetTransportadoresActivos() =>
            WebQuery.GetWebList<Usuario>($"(Rol = 'TRANSPORTADOR') AND (Activo = 1)", EntidadId);

        /// <summary>
        /// Used after saving a new transportador to fetch it back with its Id; the list holds every
        /// active or inactive transportador with that Login.
        /// </summary>
        public static List<Usuario> GetTransportadorPorDocumento(string documento) =>
            WebQuery.GetWebList<Usuario>($"(Login = '{Texto(documento)}') AND (Rol = 'TRANSPORTADOR')", EntidadId);

        /// <summary>La contraseña no viaja en la consulta: se compara con el hash guardado.</summary>
        public static List<Usuario> GetUsuarioLogin(string login, string contrasena) =>
            WebQuery.GetWebList<Usuario>($"(Login = '{Texto(login)}') AND (Activo = 1)", null).FindAll(u => u.ContraseñaValida(contrasena));

        #endregion

        #region Proveedores

        /// <summary>
        /// filtro is passed on unchanged; null returns all providers of the entity.
        /// </summary>
        public static List<Proveedor> GetProveedores(string filtro = null) =>
            WebQuery.GetWebList<Proveedor>(filtro, EntidadId);

        /// <summary>
        /// rutaId is inserted without quotes or escaping, so callers pass the id text as a bare
        /// value.
        /// </summary>
        public static List<Proveedor> GetProveedoresPorRuta(string rutaId) =>
            WebQuery.GetWebList<Proveedor>($"(Ruta = {rutaId})", EntidadId);

        #endregion

        #region Anticipos

        public static List<Anticipo> GetAnticipos(string filtro) =>
            WebQuery.GetWebList<Anticipo>(filtro, EntidadId);

        /// <summary>
        /// No entity id is passed: cuotas are selected only by their parent anticipo.
        /// </summary>
        public static List<AnticipoDetalle> GetCuotasDeAnticipo(string anticipoId) =>
            WebQuery.GetWebList<AnticipoDetalle>($"(Anticipo = {anticipoId})", null);

        /// <summary>
        /// The entity limit sits inside the subquery on Anticipo instead of in the second argument,
        /// because the detail rows reach the entity through their parent.
        /// </summary>
        public static List<AnticipoDetalle> GetCuotasPendientesEntidad() =>
            WebQuery.GetWebList<AnticipoDetalle>(
                $"(Estado = 'PENDIENTE') AND (Anticipo IN (SELECT Id FROM Anticipo WHERE Entidad = {EntidadId}))", null);

        /// <summary>
        /// beneficiarioId is compared with the Valor column of Anticipo, together with its Tipo,
        /// and no entity id is passed.
        /// </summary>
        public static List<AnticipoDetalle> GetCuotasPendientes(string tipo, string beneficiarioId) =>
            WebQuery.GetWebList<AnticipoDetalle>(
                $"(Estado = 'PENDIENTE') AND (Anticipo IN (SELECT Id FROM Anticipo WHERE Tipo = '{Texto(tipo)}' AND Valor = {beneficiarioId}))", null);

        #endregion

        #region Pagos

        /// <summary>
        /// Boundaries must match exactly, so a payment stored for days 1 to 15 is not returned when
        /// asking for days 1 to 31.
        /// </summary>
        public static List<PagoTransportador> GetPagosTransportadorPeriodo(DateTime periodoInicio, DateTime periodoFin) =>
            WebQuery.GetWebList<PagoTransportador>(
                $"(PeriodoInicio = '{periodoInicio:dd/MM/yyyy}') AND (PeriodoFin = '{periodoFin:dd/MM/yyyy}')", EntidadId);

        #endregion

        #region Jornadas

        public static List<JornadaRuta> GetJornadasPorRutaFecha(string rutaId, DateTime fecha) =>
            WebQuery.GetWebList<JornadaRuta>($"(Ruta = {rutaId}) AND (Fecha = '{fecha:dd/MM/yyyy}')", EntidadId);

        /// <summary>
        /// BETWEEN includes both end dates.
        /// </summary>
        public static List<JornadaRuta> GetJornadasTransportador(string transportadorId, DateTime fechaInicio, DateTime fechaFin) =>
            WebQuery.GetWebList<JornadaRuta>(
                $"(Transportador = {transportadorId}) AND " + $"(Fecha BETWEEN '{fechaInicio:dd/MM/yyyy}' AND '{fechaFin:dd/MM/yyyy}')", EntidadId);

        #endregion

        #region Recolecciones

        public static List<Recoleccion> GetRecoleccionesPorRutaFecha(string rutaId, DateTime fecha) =>
            WebQuery.GetWebList<Recoleccion>($"(Proveedor in (SELECT Proveedor.Id FROM Proveedor WHERE Ruta = {rutaId})) AND (FechaRecoleccion = '{fecha:dd/MM/yyyy}')", EntidadId);

        /// <summary>
        /// Returns the collections in the range whose carrier resolves to transportadorId: the
        /// carrier of the JornadaRuta for the provider's route on the collection's date, or, when
        /// no such jornada exists, the route's TransportadorPorDefecto. Example: if route R
        /// defaults to carrier A but a jornada on that day names B, that day's collections count
        /// for B only.
        /// </summary>
        public static List<Recoleccion> GetRecoleccionesResueltasTransportador(string transportadorId, DateTime fechaInicio, DateTime fechaFin)
        {
            string fi = fechaInicio.ToString("dd/MM/yyyy");
            string ff = fechaFin.ToString("dd/MM/yyyy");
            return WebQuery.GetWebList<Recoleccion>(
                $"(FechaRecoleccion BETWEEN '{fi}' AND '{ff}') AND " +
                $"(ISNULL((SELECT jr.Transportador FROM JornadaRuta jr INNER JOIN Proveedor p ON p.Ruta = jr.Ruta " +
                $"WHERE p.Id = Recoleccion.Proveedor AND jr.Fecha = CAST(Recoleccion.FechaRecoleccion AS date)), " +
                $"(SELECT r.TransportadorPorDefecto FROM Proveedor p2 INNER JOIN Ruta r ON p2.Ruta = r.Id WHERE p2.Id = Recoleccion.Proveedor)) = {transportadorId})",
                EntidadId);
        }

        #endregion

        #region Produccion

        /// <summary>
        /// No entity id is passed; rows are chosen by route and date only.
        /// </summary>
        public static List<RutaProduccion> GetProduccionPorRutaFecha(string rutaId, DateTime fecha) =>
            WebQuery.GetWebList<RutaProduccion>($"(Ruta = {rutaId}) AND (FechaProduccion = '{fecha:dd/MM/yyyy}')", null);

        #endregion

        #region Recibos

        /// <summary>
        /// Finds receipts whose period contains the given date, unlike the exact-period queries
        /// below.
        /// </summary>
        public static List<ReciboPago> GetRecibosProveedorEnFecha(string proveedorId, DateTime fecha) =>
            WebQuery.GetWebList<ReciboPago>($"('{fecha:dd/MM/yyyy}' BETWEEN PeriodoInicio AND PeriodoFin) AND (Proveedor = {proveedorId})", EntidadId);

        public static List<ReciboPago> GetRecibosProveedorPeriodo(string proveedorId, DateTime periodoInicio, DateTime periodoFin) =>
            WebQuery.GetWebList<ReciboPago>($"(Proveedor = {proveedorId}) AND (PeriodoInicio = '{periodoInicio:dd/MM/yyyy}') AND (PeriodoFin = '{periodoFin:dd/MM/yyyy}')", EntidadId);

        /// <summary>
        /// An empty list means the entity has no receipt with that code.
        /// </summary>
        public static List<ReciboPago> GetReciboPorCodigo(int codigoRecibo) =>
            WebQuery.GetWebList<ReciboPago>($"(CodigoRecibo = {codigoRecibo})", EntidadId);

        public static List<ReciboPago> GetRecibosPeriodo(DateTime periodoInicio, DateTime periodoFin) =>
            WebQuery.GetWebList<ReciboPago>($"(PeriodoInicio = '{periodoInicio:dd/MM/yyyy}') AND (PeriodoFin = '{periodoFin:dd/MM/yyyy}')", EntidadId);

        #endregion

        #region Cálculo de Leche en Periodo

        /// <summary>
        /// All collections of the entity in the range, both ends included.
        /// </summary>
        public static List<Recoleccion> GetRecoleccionesPeriodo(DateTime fechaInicio, DateTime fechaFin) =>
            WebQuery.GetWebList<Recoleccion>($"(FechaRecoleccion BETWEEN '{fechaInicio:dd/MM/yyyy}' AND '{fechaFin:dd/MM/yyyy}')", EntidadId);

        public static List<RutaProduccion> GetProduccionPorRutaPeriodo(string rutaId, DateTime fechaInicio, DateTime fechaFin) =>
            WebQuery.GetWebList<RutaProduccion>($"(Ruta = {rutaId}) AND " + $"(FechaProduccion BETWEEN '{fechaInicio:dd/MM/yyyy}' AND '{fechaFin:dd/MM/yyyy}')", null);

        #endregion

        #region Valores Litro

        /// <summary>
        /// Without rutaId only the date is filtered, so every route's value for that day returns;
        /// with rutaId "7" the filter gains AND (Ruta = 7).
        /// </summary>
        public static List<ValorLitro> GetValoresLitro(DateTime fecha, string rutaId = null) =>
            WebQuery.GetWebList<ValorLitro>($"(Fecha = '{fecha:dd/MM/yyyy}')" + (rutaId != null ? $" AND (Ruta = {rutaId})" : ""), null);

        public static List<ValorLitro> GetValoresLitroPorRuta(string rutaId) =>
            WebQuery.GetWebList<ValorLitro>($"(Ruta = {rutaId})", null);

        #endregion
    }
}
