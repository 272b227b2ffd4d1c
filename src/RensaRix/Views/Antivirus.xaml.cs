/*
 * Code-behind for the Antivirus view, which only loads its XAML markup.
 */
using System.Windows.Controls;

namespace RensaRix.Views;

public partial class Antivirus : UserControl
{
    public Antivirus()
    {
        InitializeComponent();
    }
}
