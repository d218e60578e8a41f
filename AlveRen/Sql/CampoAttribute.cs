using System;

namespace AlveRen.Sql
{
    /// <summary>
    /// Relaciona una propiedad con la columna de su tabla (la tabla es el nombre de la clase).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CampoAttribute : Attribute
    {
        /// <summary>Nombre de la columna.</summary>
        public string Nombre { get; }

        /// <summary>La columna es la llave (Id) de la tabla.</summary>
        public bool Llave { get; }

        /// <summary>Clase relacionada: la columna guarda el Id de esa fila.</summary>
        public Type Tipo { get; }

        /// <summary>Expresión que calcula el valor; la columna no se guarda.</summary>
        public string SubConsulta { get; set; }

        public CampoAttribute(string nombre, bool llave = false)
        {
            Nombre = nombre;
            Llave = llave;
        }

        public CampoAttribute(string nombre, Type tipo)
        {
            Nombre = nombre;
            Tipo = tipo;
        }
    }
}
