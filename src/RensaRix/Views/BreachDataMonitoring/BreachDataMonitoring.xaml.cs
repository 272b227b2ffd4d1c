/*
 * Code-behind for a WPF user control; its constructor only loads the control's XAML-defined
 * layout.
 */
using System.Windows.Controls;

namespace RensaRix.Views.BreachDataMonitoring
{
    /// <summary>
    /// Interaction logic for BreachDataMonitoring.xaml
    /// </summary>
    public partial class BreachDataMonitoring : UserControl
    {
        public BreachDataMonitoring()
        {
            // Builds the visual tree from the markup; any named elements stay null until this
            // runs.
            InitializeComponent();
        }
    }
}
