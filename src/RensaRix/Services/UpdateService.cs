/*
 * Checks for, downloads, verifies and launches application updates, through one lazily created
 * instance. HasUpdates fetches the latest release for the selected channel and stores it in
 * AppModel, which every later step reads. While AppModel is null, AskForConfirmation returns
 * Cancel and DownloadUpdate and Install return false. DownloadUpdate writes the installer to the
 * temp folder and reports progress through DownloadProgressPercentage. Install needs that same
 * file, checks its SHA-256 against the release checksum, and only then starts it elevated.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using RensaRix.Models;
using RensaRix.Shared;

namespace RensaRix.Services
{
    internal class UpdateService
    {
        public static UpdateService Instance => Lazy.Value;

#nullable enable
        public delegate void Notification();
        public event Notification? DownloadProgressChanged = delegate { };
#nullable disable

        private UpdateService()
        {
        }

        public AppModel? AppModel { get; set; }

        /// <summary>
        /// Versions are compared as System.Version, so a cloud version of 1.10.0 counts as newer
        /// than a local 1.9.5, even though it sorts lower as text. A null API result leaves
        /// AppModel unchanged and returns false.
        /// </summary>
        public async Task<bool> HasUpdates()
        {
            var latestApp = await ApiService.Instance.AppVersion(InfoService.Instance.SelectedUpdateChannel);
            var currentVersion = Utilities.Version;

            Logger.Log(GetType(), $"appVersion {currentVersion}");
            if (latestApp is not null)
            {
                AppModel = latestApp;
                if (AppModel is not null)
                {
                    var cloudVersion = new Version(AppModel.version);
                    Logger.Log(GetType(), $"cloudVersion {cloudVersion}");
                    return cloudVersion > currentVersion;
                }
            }
            return false;
        }

        public MessageBoxResult AskForConfirmation()
        {
            // Cancel is kept when no release is known, so a missing release reads the same as the
            // user refusing.
            var result = MessageBoxResult.Cancel;

            var appModel = Instance.AppModel;
            if (appModel is not null)
            {
                var appVersion = new Version(appModel.version);
                if (VpnService.Instance.Connected)
                {
                    result = MessageBox.Show($"A new update is available ({appVersion.ToString(3)}).\n\n" +
                                             $"However, downloading and installing a new update will cause the VPN to disconnect.\n\n" +
                                             $"Would you like to continue?", "Update Available", MessageBoxButton.OKCancel, MessageBoxImage.Information);
                }
                else
                {
                    result = MessageBox.Show($"A new update is available ({appVersion.ToString(3)}).\n\nDo you want to update now?", "Update Available", MessageBoxButton.OKCancel, MessageBoxImage.Information);
                }
            }

            return result;
        }

        private double? downloadProgressPercentage;
        /// <summary>
        /// Every assignment raises DownloadProgressChanged, so listeners also see the reset to null
        /// after a download.
        /// </summary>
        public double? DownloadProgressPercentage
        {
            get => downloadProgressPercentage;
            set
            {
                downloadProgressPercentage = value;
                DownloadProgressChanged?.Invoke();
            }
        }

        public async Task<bool> DownloadUpdate()
        {
            try
            {
                if (AppModel is null)
                {
                    return false;
                }

                // The extension is the text after the URL's last dot; for example, a URL ending in
                // setup.msi gives msi and a destination of RensaRixSetup.msi. Install rebuilds the
                // same path, so the two must stay in step.
                var extension = AppModel.updateUrl.Split(".").Last();
                var destinationPath = Path.Combine(Utilities.TempFolder, "RensaRixSetup." + extension);
                Logger.Log(GetType(), "Download update to " + destinationPath + " starting", Utilities.Debug, false, null, "DownloadUpdate", !Utilities.Debug);

                using (var client = new Utilities.HttpClientDownloadWithProgress(AppModel.updateUrl, destinationPath))
                {
                    // Each progress report is forwarded to DownloadProgressPercentage, which
                    // raises the event, and logged together with the byte counts.
                    client.ProgressChanged += (totalFileSize, totalBytesDownloaded, progressPercentage) =>
                    {
                        DownloadProgressPercentage = progressPercentage;
                        Logger.Log(GetType(), $"{progressPercentage}% ({totalBytesDownloaded}/{totalFileSize})");
                    };

                    await client.StartDownload();
                }

                // A short pause after the download client is disposed and before the file is
                // reopened for hashing.
                await Task.Delay(250);

                var checksum = Utilities.Sha256FileChecksum(destinationPath);
                DownloadProgressPercentage = null;
                Logger.Log(GetType(), "Download update completed with checksum " + checksum, Utilities.Debug, false, null, "DownloadUpdate", !Utilities.Debug);

                // A plain string comparison, so the API checksum must match the exact format
                // Sha256FileChecksum produces, including letter case.
                return checksum == AppModel.checksum;
            }
            catch (IOException ex)
            {
                // File access errors get their own message. Both catch paths log and return false
                // rather than throw.
                MessageBox.Show("We ran into an issue while trying to update RensaRix. Please make sure no third party applications such as Antivirus or Malware Protection programs are blocking RensaRix.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                Logger.Log(GetType(), ex);
                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occured while downloading the update. Please try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                Logger.Log(GetType(), ex);
                return false;
            }
        }

        public bool Install()
        {
            try
            {
                Logger.Log(GetType(), "Installing a new version of the app");

                if (AppModel is null)
                {
                    return false;
                }

                var extension = AppModel.updateUrl.Split(".").Last();
                var programToExecutePath = Path.Combine(Utilities.TempFolder, "RensaRixSetup." + extension);
                Logger.Log(GetType(), $"Install file {programToExecutePath} exists? {File.Exists(programToExecutePath)}");
                if (!File.Exists(programToExecutePath))
                {
                    return false;
                }

                Logger.Log(GetType(), "Checking the checksums, file vs cloud " + Utilities.Sha256FileChecksum(programToExecutePath) + " vs " + AppModel.checksum);
                // The file is hashed again here rather than relying on DownloadUpdate's result, so
                // a file changed after the download is not launched.
                if (Utilities.Sha256FileChecksum(programToExecutePath) != AppModel.checksum)
                {
                    return false;
                }

                Logger.Log(GetType(), "Launching the installer process");
                // UseShellExecute with the runas verb asks Windows to start the installer
                // elevated. Declining that prompt throws, which lands in the catch below.
                var processStartInfo = new ProcessStartInfo()
                {
                    FileName = programToExecutePath,
                    Arguments = "/update 1",
                    WorkingDirectory = Path.GetDirectoryName(programToExecutePath),
                    UseShellExecute = true,
                    Verb = "runas"
                };

                Logger.Log(GetType(), "Starting the installer process");
                Process.Start(processStartInfo);
                Logger.Log(GetType(), "Completed the installer process");

                // True means only that the process was started; the installer's own outcome is not
                // awaited.
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred while trying to install the update. Please try again later.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                Logger.Log(GetType(), ex);
                return false;
            }
        }

        /// <summary>
        /// Lazy&lt;T&gt; defaults to thread-safe initialization, so AppModel and the progress value
        /// live on a single shared instance.
        /// </summary>
        private static readonly Lazy<UpdateService> Lazy = new(() => new UpdateService());
    }
}
