/*
 * Depth-first, pre-order search of the WPF visual tree that returns the first descendant of type
 * T, never testing padre itself; a match deep under an earlier child wins over a later direct
 * child.
 */
using System.Windows;
using System.Windows.Media;

namespace AlveRen.WPF
{
    public static class Controller
    {
        /// <summary>Primer descendiente visual de tipo T, o null.</summary>
        public static T FindVisualChild<T>(DependencyObject padre) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(padre); i++)
            {
                DependencyObject hijo = VisualTreeHelper.GetChild(padre, i);
                T encontrado = hijo as T ?? FindVisualChild<T>(hijo);
                if (encontrado != null) return encontrado;
            }
            return null;
        }
    }
}
