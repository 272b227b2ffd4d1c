using System.Windows;

namespace RensaRix
{
    public partial class App : Application
    {
    }
}
