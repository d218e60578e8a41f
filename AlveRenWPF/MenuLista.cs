/*
 * Describes one menu entry: the label and icon for its button, the type created when it is opened
 * and the comma-separated roles allowed to see it.
 */
using MaterialDesignThemes.Wpf;
using System;
using System.Linq;

namespace AlveRen.WPF
{
    public class MenuLista
    {
        public string Nombre { get; set; }
        public string Formulario { get; set; }
        public string AssemblyLocation { get; set; }
        public string Categoria { get; set; }
        public string RolesAdmitidos { get; set; }
        public string Descripcion { get; set; }
        public PackIconKind Icono { get; set; }

        public string[] ListaRolesAdmitidos
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(RolesAdmitidos))
                    return RolesAdmitidos.Split(',');
                else
                    return new string[] { };
            }
        }

        /// <summary>
        /// Exact, case-sensitive match against the split list, with no trimming, so "Admin, Ventas"
        /// admits Admin but not Ventas; an empty or whitespace RolesAdmitidos admits no role.
        /// </summary>
        public bool ValidarRolAdmitido(string rol)
        {
            if (ListaRolesAdmitidos.Contains(rol)) return true;
            return false;
        }
    }
}
