using System.Collections.Generic;

namespace AlveRen.Sql
{
    public enum TipoRespuesta
    {
        Exito, ErrorInterno, DatosInvalidos
    }

    /// <summary>
    /// Respuesta de una operación. Si Validaciones tiene mensajes es DatosInvalidos y Error los
    /// lista.
    /// </summary>
    public class Comando
    {
        private string error;
        private TipoRespuesta tipoRespuesta;

        public List<string> Validaciones { get; set; } = new List<string>();

        public string Error
        {
            get { return error ?? (Validaciones.Count > 0 ? string.Join("\r\n", Validaciones) : null); }
            set { error = value; }
        }

        public TipoRespuesta TipoRespuesta
        {
            get { return Validaciones.Count > 0 ? TipoRespuesta.DatosInvalidos : tipoRespuesta; }
            set { tipoRespuesta = value; }
        }

        public Comando() { }

        /// <summary>Con un error es ErrorInterno; con null es Exito.</summary>
        public Comando(string error)
        {
            Error = error;
            if (error != null) TipoRespuesta = TipoRespuesta.ErrorInterno;
        }

        /// <summary>Agrega los mensajes de otro comando.</summary>
        public void AnexarComando(Comando comando)
        {
            Validaciones.AddRange(comando.Validaciones);
        }
    }
}
