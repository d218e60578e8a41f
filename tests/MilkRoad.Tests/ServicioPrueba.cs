/*
 * Test fixture that drops the test database, starts the service in process on a local HTTPS
 * address with the test connection string, and then points the model at it. xUnit builds one
 * instance for the "Servicio" collection and disposes it after the last test, stopping the
 * service. Dropping the database first means a run does not start with data left by an earlier
 * run.
 */
using AlveRen.Extensions;
using MilkRoadModel;
using MilkRoadService;
using Microsoft.AspNetCore.Builder;
using Npgsql;
using Xunit;

namespace MilkRoad.Tests
{
    /// <summary>
    /// Arranca el servicio sobre una base de pruebas nueva en 127.0.0.1 y apunta el modelo a él,
    /// como lo hace el programa.
    /// </summary>
    public sealed class ServicioPrueba : IDisposable
    {
        public const string Host = "127.0.0.1:44381";
        public const string Cadena = "Host=127.0.0.1;Port=5432;Username=milkroad;Password=milkroad;Database=milkroad_pruebas";

        readonly WebApplication servicio;

        public ServicioPrueba()
        {
            // Connects to the postgres maintenance database, because PostgreSQL does not drop the
            // database a session is connected to. FORCE also ends other sessions still open on it.
            var datosBase = new NpgsqlConnectionStringBuilder(Cadena) { Database = "postgres" };
            using (var conexion = new NpgsqlConnection(datosBase.ConnectionString))
            {
                conexion.Open();
                new NpgsqlCommand("DROP DATABASE IF EXISTS milkroad_pruebas WITH (FORCE)", conexion).ExecuteNonQuery();
            }

            servicio = Servicio.Crear(new[] { "--urls=https://" + Host, "--ConnectionStrings:MilkRoad=" + Cadena, "--Logging:LogLevel:Default=Warning" });
            // A constructor cannot await, so startup is waited on synchronously before any test
            // runs.
            servicio.StartAsync().GetAwaiter().GetResult();

            // Culture and the model's connection are set only after the service is listening, so
            // the first request has somewhere to go.
            Helpers.SetCulture();
            DataConec.UrlWebService = Host;
            DataConec.SetConexion();
        }

        public void Dispose() => servicio.StopAsync().GetAwaiter().GetResult();
    }

    /// <summary>
    /// Binds the collection name used by the test classes to this fixture.
    /// </summary>
    [CollectionDefinition("Servicio")]
    public class ColeccionServicio : ICollectionFixture<ServicioPrueba> { }
}
