/*
 * Defines an application user within an entity, with login data, role, active flag and carrier
 * payment terms. It also derives a payment status from an attached period payment and hashes or
 * verifies passwords with BCrypt.
 */
using AlveRen.Sql;

using Newtonsoft.Json;


namespace MilkRoadModel
{
    public class Usuario
    {
        #region Campos
        [Campo("Id", true)]
        public string Id { get; set; }

        [Campo("Entidad", typeof(Entidad))]
        public Entidad Entidad { get; set; }

        [Campo("Nombre")]
        public string Nombre { get; set; }
        #endregion

        [Campo("Login")]
        public string Login { get; set; }

        [Campo("Contraseña")]
        public string Contraseña { get; set; }

        [Campo("Rol")]
        public string Rol { get; set; }

        [Campo("Activo")]
        public bool Activo { get; set; }

        #region Campos
        [Campo("ModalidadPago")]
        public string ModalidadPago { get; set; }

        [Campo("TarifaLitro")]
        public decimal TarifaLitro { get; set; }

        [Campo("TarifaJornada")]
        public decimal TarifaJornada { get; set; }
        #endregion
        
        /// <summary>
        /// The payment is attached in memory for one period and is excluded from Newtonsoft JSON
        /// output.
        /// </summary>
        [JsonIgnore]
        public PagoTransportador PagoTransportadorPeriodo { get; set; }

        /// <summary>
        /// With no payment attached the status reads "PENDIENTE"; otherwise it repeats the
        /// payment's Estado.
        /// </summary>
        public string EstadoPago { get { return PagoTransportadorPeriodo == null ? "PENDIENTE" : PagoTransportadorPeriodo.Estado; } }

        /// <summary>
        /// La contraseña se guarda como hash BCrypt, con su sal, y nunca en claro.
        /// </summary>
        public static string CifrarContraseña(string contraseña) => BCrypt.Net.BCrypt.HashPassword(contraseña);

        /// <summary>
        /// True si la contraseña corresponde al hash guardado en Contraseña.
        /// </summary>
        public bool ContraseñaValida(string contraseña) =>
            Contraseña?.StartsWith("$2") == true && BCrypt.Net.BCrypt.Verify(contraseña, Contraseña);
    }
}
