/*
 * WPF user control code-behind whose constructor only loads the control's XAML-defined layout.
 */
using System.Windows.Controls;

namespace VelmeTo
{
    public partial class uc1_Info : UserControl
    {
        public uc1_Info()
        {
            InitializeComponent();
        }
    }
}
