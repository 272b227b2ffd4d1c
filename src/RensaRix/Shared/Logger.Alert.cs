using System.Windows;

namespace RensaRix.Shared
{
    public static partial class Logger
    {
        /// <summary>
        /// A MessageBox, on the UI thread when there is an application
        /// </summary>
        static partial void ShowAlert(string message, bool isCriticalAlert)
        {
            void show() => MessageBox.Show(message, "RensaRix", MessageBoxButton.OK, isCriticalAlert ? MessageBoxImage.Error : MessageBoxImage.Warning);

            // With no Application there is no dispatcher, so the box shows on the calling thread.
            // InvokeAsync returns without waiting for the box to close.
            if (Application.Current != null)
                Application.Current.Dispatcher.InvokeAsync(show);
            else
                show();
        }
    }
}
