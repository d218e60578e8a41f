/*
 * Code-behind for a WPF user control whose content is defined in XAML.
 */
using System.Windows.Controls;

namespace AlveRen.WPF
{
    public partial class TextBoxLabel : UserControl
    {
        public TextBoxLabel()
        {
            // Builds the XAML-defined elements, which are unusable before this call.
            InitializeComponent();
        }
    }
}
