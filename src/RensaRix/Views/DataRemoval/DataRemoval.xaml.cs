using System.Windows.Controls;

namespace RensaRix.Views.DataRemoval
{
    /// <summary>
    /// Interaction logic for DataRemoval.xaml
    /// </summary>
    public partial class DataRemoval : UserControl
    {
        public DataRemoval()
        {
            // Builds the controls from the XAML; code needing them must follow.
            InitializeComponent();
        }
    }
}
