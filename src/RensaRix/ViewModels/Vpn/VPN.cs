/*
 * Backs the VPN screen with values read on demand from InfoService, VpnService and settings, and
 * with an animation that follows the connection process stage. Three events drive it. ApiService's
 * IP change refreshes network details, VpnService's connection change refreshes status text,
 * colors, icon and region display, and VpnService's stage change feeds VpnProcessStatus. Setting
 * VpnProcessStatus announces either the Lottie JSON pair or the GIF pair of animation properties,
 * depending on LottieDisplayable. When Lottie is used, each stage change first waits on
 * LottieAnimationBlocker, so stage updates are applied one per signal.
 */
using Microsoft.VisualStudio.Threading;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using RensaRix.Services;
using RensaRix.Properties;
using RensaRix.Shared;
using static RensaRix.Shared.Utilities;
using System.Windows.Media.Animation;
using System.Windows;
using Sentry.Protocol;
using Sentry.Internal.Extensions;
using System.IO;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace RensaRix.ViewModels.Vpn
{
    public class VPN : BaseViewModel
    {
        #region Local Network Access And Debugging

        public bool LocalNetworkAccessDebugging => Utilities.Debug;

        #endregion

        #region Network Name and Location

        public string CurrentIpAddress => InfoService.Instance.CurrentIpAddress;
        private string previous_NetworkName => InfoService.Instance.Previous_NetworkName;
        public string NetworkName => InfoService.Instance.NetworkName;
        public string ISPName => InfoService.Instance.ISPName;
        /// <summary>
        /// ToString(3) keeps three version components, so version 10.0.19045.1 reads "Windows
        /// 10.0.19045".
        /// </summary>
        public string OSVersion => "Windows " + Utilities.GetOSVersion().ToString(3);
        #endregion

        #region Lottie Support

        /// <summary>
        /// The two are opposites: the Lottie animation is used when Utilities.IsWindows8Plus is
        /// true, and the GIF fallback otherwise.
        /// </summary>
        public bool LottieNotDisplayable => !LottieDisplayable;
        public bool LottieDisplayable => Utilities.IsWindows8Plus;

        #endregion

        #region Connection Region Selection and Detection

        public string ConnectionLocationName => InfoService.Instance.ConnectionLocationName;
        public Vpn.Region ConfirmedSelectedRegion => InfoService.Instance.ConfirmedSelectedRegion;

        /// <summary>
        /// Same rule as on the overview: this and CountryFlagShow are always opposites.
        /// </summary>
        public bool FastestIconShow
        {
            get
            {
                if (VpnService.Instance.Connected)
                    return false;
                return ConfirmedSelectedRegion == null || ConfirmedSelectedRegion.Equals(RegionSelection.Fastest);
            }
        }

        public bool CountryFlagShow
        {
            get
            {
                if (VpnService.Instance.Connected)
                    return true;
                if (ConfirmedSelectedRegion == null || ConfirmedSelectedRegion.Equals(RegionSelection.Fastest))
                    return false;
                return true;
            }
        }

        /// <summary>
        /// While connected, the flag comes from the connected server's datacenter country, so US
        /// gives "Assets/Flags/FlagUS.png". If connected with no known server, it falls through to
        /// the selected region's flag, and with no selection to null.
        /// </summary>
        public ImageSource SelectedOrDetectedCountryFlag
        {
            get
            {
                if (VpnService.Instance.Connected && VpnService.Instance.ConnectedServer != null)
                    return ImageManipulation.LoadEmbeddedResource("Assets/Flags/Flag" + VpnService.Instance.ConnectedServer.datacenter.country + ".png");
                if (ConfirmedSelectedRegion != null)
                    return ConfirmedSelectedRegion.Flag;
                return null;
            }
        }

        public string SelectedOrDetectedCountryName => InfoService.Instance.SelectedOrDetectedCountryName;
        private string DetectedCountryCode => InfoService.Instance.CurrentIpCountryCode;

        /// <summary>
        /// &amp;&amp; binds tighter than ||: a region must exist, and then either state selection
        /// is on with the region marked fastest, or the region equals the Fastest selection.
        /// </summary>
        public bool AlgorithmicFastestSelection =>
          ConfirmedSelectedRegion != null &&
          (Properties.Settings.Default.state_selection && ConfirmedSelectedRegion.IsFastest || ConfirmedSelectedRegion.Equals(RegionSelection.Fastest));

        /// <summary>
        /// Connected with a known server shows "state, countryName" when state selection is on, for
        /// example "Texas, United States"; concatenation turns a null state into an empty string,
        /// giving ", United States". With state selection off it shows the country name, or "" if
        /// that is null. Otherwise the disconnected rules apply: "Fastest" for no selection or the
        /// Fastest selection, else the region's DisplayName.
        /// </summary>
        public string ConnectionRegionName
        {
            get
            {
                if (VpnService.Instance.Connected && VpnService.Instance.ConnectedServer != null)
                {
                    if (Properties.Settings.Default.state_selection)
                        return VpnService.Instance.ConnectedServer.datacenter.state + ", " +
                               VpnService.Instance.ConnectedServer.datacenter.countryName;
                    else
                        return VpnService.Instance.ConnectedServer.datacenter.countryName ?? "";
                }

                if (ConfirmedSelectedRegion == null || ConfirmedSelectedRegion.Equals(RegionSelection.Fastest))
                    return "Fastest";
                else
                    return ConfirmedSelectedRegion.DisplayName;
            }
        }

        #endregion

        #region Graphics Properties

        public bool IsConnected => VpnService.Instance.Connected;
        public bool IsNotConnected => !IsConnected;

        public Geometry SettingsSVG_1 => Utilities.SettingsGearSVG_1;
        public Geometry SettingsSVG_2 => Utilities.SettingsGearSVG_2;

        public Geometry StatusIcon
        {
            get
            {
                if (IsConnected)
                    return Utilities.LockedSVG;
                else
                    return Utilities.UnlockedSVG;
            }
        }

        /// <summary>
        /// FindResource throws when a key is missing, so these four brushes depend on
        /// ForestGreen15, GoldenBell15, ForestGreen and GoldenBell existing in application
        /// resources. There is no literal fallback as in Overview.
        /// </summary>
        public Brush TranslucentStatusColor
        {
            get
            {
                if (IsConnected)
                    return Application.Current.FindResource("ForestGreen15") as SolidColorBrush;
                return Application.Current.FindResource("GoldenBell15") as SolidColorBrush;
            }
        }

        public Brush StatusTextColor
        {
            get
            {
                if (IsConnected)
                    return Application.Current.FindResource("ForestGreen") as SolidColorBrush;
                return Application.Current.FindResource("GoldenBell") as SolidColorBrush;
            }
        }

        public string StatusText
        {
            get
            {
                if (IsConnected)
                    return "Protected";
                return "Exposed";
            }
        }

        private VpnProcessStatus _VpnProcessStatus;
        /// <summary>
        /// Only the animation pair the view actually uses is announced. Because LottieDisplayable
        /// is read on each set, Lottie and GIF properties never both receive notifications for one
        /// change.
        /// </summary>
        public VpnProcessStatus VpnProcessStatus
        {
            get => _VpnProcessStatus;
            set
            {
                _VpnProcessStatus = value;
                OnPropertyChanged("VpnProcessStatus");
                if (LottieDisplayable)
                {
                    OnPropertyChanged("AnimationLoop");
                    OnPropertyChanged("AnimationFile");
                }
                else
                {
                    OnPropertyChanged("AnimationLoopGif");
                    OnPropertyChanged("AnimationFileGif");
                }
            }
        }

        /// <summary>
        /// Connecting and Reconnecting, the two in-progress stages, return -1; every other stage
        /// and any unlisted value return 0.
        /// </summary>
        public int AnimationLoop
        {
            get
            {
                switch (VpnProcessStatus)
                {
                    case VpnProcessStatus.Idle:
                        return 0;
                    case VpnProcessStatus.ConnectRequested:
                        return 0;
                    case VpnProcessStatus.Connecting:
                        return -1;
                    case VpnProcessStatus.Connected:
                        return 0;
                    case VpnProcessStatus.Disconnecting:
                        return 0;
                    case VpnProcessStatus.Cancelling:
                        return 0;
                    case VpnProcessStatus.Reconnecting:
                        return -1;
                }

                return 0;
            }
        }

        /// <summary>
        /// Paths sit under Utilities.AppRoot, for example AppRoot\Assets\Animations\CLICK.json for
        /// ConnectRequested. Connecting and Reconnecting share the orange loader, and unlisted
        /// values fall back to INTRO.
        /// </summary>
        public string AnimationFile
        {
            get
            {
                switch (VpnProcessStatus)
                {
                    case VpnProcessStatus.Idle:
                        return Path.Combine(Utilities.AppRoot, "Assets", "Animations", "INTRO.json");
                    case VpnProcessStatus.ConnectRequested:
                        return Path.Combine(Utilities.AppRoot, "Assets", "Animations", "CLICK.json");
                    case VpnProcessStatus.Connecting:
                        return Path.Combine(Utilities.AppRoot, "Assets", "Animations", "LOADER ORANGE.json");
                    case VpnProcessStatus.Connected:
                        return Path.Combine(Utilities.AppRoot, "Assets", "Animations", "GREEN SHIELD.json");
                    case VpnProcessStatus.Disconnecting:
                        return Path.Combine(Utilities.AppRoot, "Assets", "Animations", "GREEN SHIELD OUT.json");
                    case VpnProcessStatus.Cancelling:
                        return Path.Combine(Utilities.AppRoot, "Assets", "Animations", "CANCEL.json");
                    case VpnProcessStatus.Reconnecting:
                        return Path.Combine(Utilities.AppRoot, "Assets", "Animations", "LOADER ORANGE.json");
                }

                return Path.Combine(Utilities.AppRoot, "Assets", "Animations", "INTRO.json");
            }
        }

        /// <summary>
        /// GIF counterpart of AnimationLoop: the same two in-progress stages get a count of 0, and
        /// all others get 1.
        /// </summary>
        public RepeatBehavior AnimationLoopGif
        {
            get
            {
                switch (VpnProcessStatus)
                {
                    case VpnProcessStatus.Idle:
                        return new RepeatBehavior(1);
                    case VpnProcessStatus.ConnectRequested:
                        return new RepeatBehavior(1);
                    case VpnProcessStatus.Connecting:
                        return new RepeatBehavior(0);
                    case VpnProcessStatus.Connected:
                        return new RepeatBehavior(1);
                    case VpnProcessStatus.Disconnecting:
                        return new RepeatBehavior(1);
                    case VpnProcessStatus.Cancelling:
                        return new RepeatBehavior(1);
                    case VpnProcessStatus.Reconnecting:
                        return new RepeatBehavior(0);
                }

                return new RepeatBehavior(1);
            }
        }

        /// <summary>
        /// Same stage-to-file mapping as AnimationFile, using the .gif files in Animation_GIFs.
        /// </summary>
        public string AnimationFileGif
        {
            get
            {
                switch (VpnProcessStatus)
                {
                    case VpnProcessStatus.Idle:
                        return Path.Combine(Utilities.AppRoot, "Assets", "Animation_GIFs", "INTRO.gif");
                    case VpnProcessStatus.ConnectRequested:
                        return Path.Combine(Utilities.AppRoot, "Assets", "Animation_GIFs", "CLICK.gif");
                    case VpnProcessStatus.Connecting:
                        return Path.Combine(Utilities.AppRoot, "Assets", "Animation_GIFs", "LOADER ORANGE.gif");
                    case VpnProcessStatus.Connected:
                        return Path.Combine(Utilities.AppRoot, "Assets", "Animation_GIFs", "GREEN SHIELD.gif");
                    case VpnProcessStatus.Disconnecting:
                        return Path.Combine(Utilities.AppRoot, "Assets", "Animation_GIFs", "GREEN SHIELD OUT.gif");
                    case VpnProcessStatus.Cancelling:
                        return Path.Combine(Utilities.AppRoot, "Assets", "Animation_GIFs", "CANCEL.gif");
                    case VpnProcessStatus.Reconnecting:
                        return Path.Combine(Utilities.AppRoot, "Assets", "Animation_GIFs", "LOADER ORANGE.gif");
                }

                return Path.Combine(Utilities.AppRoot, "Assets", "Animation_GIFs", "INTRO.gif");
            }
        }

        public bool ChangedVpnAnimation = false;
        /// <summary>
        /// AsyncAutoResetEvent starts unsignaled and releases one waiter per Set before resetting,
        /// so each waiting stage handler proceeds only after its own signal on this public field.
        /// </summary>
        public AsyncAutoResetEvent LottieAnimationBlocker = new AsyncAutoResetEvent(allowInliningAwaiters: true);

        #endregion

        #region Constructors

        /// <summary>
        /// The initial refresh runs before subscribing so the view starts with current values. A
        /// stage of Disconnecting, Cancelling or Idle is passed to
        /// VpnService.ResetVpnProcessStatusToIdle before the stage is copied. With Lottie in use,
        /// that first copy still waits for the blocker's first signal.
        /// </summary>
        public VPN()
        {
            OnCurrentIpChanged();
            OnConnectionChanged();
            if (VpnService.Instance.VpnProcessStage == VpnProcessStatus.Disconnecting ||
                VpnService.Instance.VpnProcessStage == VpnProcessStatus.Cancelling ||
                VpnService.Instance.VpnProcessStage == VpnProcessStatus.Idle)
                VpnService.ResetVpnProcessStatusToIdle();
            OnConnectionProcessStageChanged();
            OnPropertyChanged("SelectedOrDetectedCountryName");
            ApiService.Instance.CurrentIpChanged += OnCurrentIpChanged;
            VpnService.Instance.ConnectionChanged += OnConnectionChanged;
            VpnService.Instance.ConnectionProcessStageChanged += OnConnectionProcessStageChanged;
        }

        #endregion

        #region Event Handlers

        private void OnCurrentIpChanged()
        {
            OnPropertyChanged("OSVersion");
            OnPropertyChanged("CurrentIpAddress");
            OnPropertyChanged("NetworkName");
            OnPropertyChanged("ISPName");
            //Disable UserActionDisconnection when we change networks so that we autoreconnect.
            if (previous_NetworkName != NetworkName)
            {
                VpnService.Instance.UserActionDisconnection = false;
            }
        }

        /// <summary>
        /// Refreshes every property that branches on IsConnected, the connected server or the
        /// confirmed selection.
        /// </summary>
        private void OnConnectionChanged()
        {
            OnPropertyChanged("IsConnected");
            OnPropertyChanged("IsNotConnected");
            OnPropertyChanged("ConnectionLocationName");
            OnPropertyChanged("ConfirmedSelectedRegion");
            OnPropertyChanged("ConnectionRegionName");
            OnPropertyChanged("FastestIconShow");
            OnPropertyChanged("CountryFlagShow");
            OnPropertyChanged("SelectedOrDetectedCountryName");
            OnPropertyChanged("SelectedOrDetectedCountryFlag");
            OnPropertyChanged("AlgorithmicFastestSelection");
            OnPropertyChanged("SelectedOrDetectedCountryName");
            OnPropertyChanged("StatusText");
            OnPropertyChanged("StatusTextColor");
            OnPropertyChanged("TranslucentStatusColor");
            OnPropertyChanged("StatusIcon");
        }

        /// <summary>
        /// Being async void, this cannot be awaited by the event source. Several stage changes
        /// arriving before a signal each wait in turn. Each one then copies VpnService's stage as
        /// it is when it resumes, not the stage that raised it.
        /// </summary>
        private async void OnConnectionProcessStageChanged()
        {
            if (LottieDisplayable)
            {
                await LottieAnimationBlocker.WaitAsync();
            }
            VpnProcessStatus = VpnService.Instance.VpnProcessStage;
        }

        #endregion
    }
}
