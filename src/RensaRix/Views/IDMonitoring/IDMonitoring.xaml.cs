using System.Windows.Controls;

namespace RensaRix.Views.IDMonitoring
{
    /// <summary>
    /// Interaction logic for IDMonitoring.xaml
    /// </summary>
    public partial class IDMonitoring : UserControl
    {
        public IDMonitoring()
        {
            // Loads the XAML; keep any setup touching named elements after this.
            InitializeComponent();
        }
    }
}
