/*
 * Builds the region lists for a VPN server picker from VpnService's server scan: one title region
 * per country, each holding a "fastest of region" entry followed by its distinct states. A pending
 * selection is kept here, while the confirmed selection lives in InfoService; confirming also
 * starts a VPN connection. Favorites are persisted as region Ids in application settings, and
 * expanded titles are remembered by Id, so both survive list rebuilds. The singleton Instance
 * rebuilds the lists on every access, and ServersChanged triggers a rebuild too. Two value
 * converters follow: one shows content for empty text, and one trims text to a fixed pixel width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using System.Text.RegularExpressions;
using System.Windows.Media;
using System.ComponentModel;
using System.Globalization;
using System.ServiceProcess;
using System.Resources;
using RensaRix.Services;
using RensaRix.Models;
using System.Threading.Tasks;
using RensaRix.Views.Intro;
using RensaRix.Properties;
using RensaRix.Views.Vpn;

namespace RensaRix.ViewModels.Vpn
{
    public class RegionSelection : BaseViewModel
    {
        private ObservableCollection<Region> _AllRegions;
        private ObservableCollection<Region> _FavoriteRegions;
        private ObservableCollection<Region> _SearchListedRegions;
        /// <summary>
        /// Static, so the single "Fastest" placeholder is shared and keeps its selected flag across
        /// list rebuilds.
        /// </summary>
        private static Region _Fastest;
        /// <summary>
        /// The pending choice made in the UI; it becomes the confirmed one only through
        /// ConfirmRegionSelection.
        /// </summary>
        private Region _SelectedRegion;
        private string _SearchText;

        /// <summary>
        /// Backing field for the lazily created singleton returned by Instance.
        /// </summary>
        private static RegionSelection _Instance;
        /// <summary>
        /// Built on first read with IsSelected already true and then reused; this placeholder is
        /// not part of AllRegions, so selection code must clear its flag separately.
        /// </summary>
        public static Region Fastest
        {
            get
            {
                if (_Fastest == null)
                {
                    _Fastest = new Region() { 
                        RegionName = "Fastest",
                        SubRegionName = "",
                        Code = "XX",
                        IsFastest = false,
                        FastestOfRegion = false,
                        AreSubRegionsVisible = false,
                        IsTitle = false,
                        IsSelected = true 
                    };
                }
                return _Fastest;
            }
            set
            {
                _Fastest = value;
            }
        }
        /// <summary>
        /// Writes to InfoService, which ConfirmedSelectedRegion reads back, so the confirmed choice
        /// is held outside this view model.
        /// </summary>
        private static void ConfirmSelectedRegion(Region selectedRegion)
        {
            InfoService.Instance.ConfirmedSelectedRegion = selectedRegion;
        }
        public Region ConfirmedSelectedRegion
        {
            get
            {
                return InfoService.Instance.ConfirmedSelectedRegion;
            }
        }
        /// <summary>
        /// Private, yet it raises a change notice, so UI elements bound by name still see updates.
        /// </summary>
        private Region SelectedRegion
        {
            get
            {
                return _SelectedRegion;
            }
            set
            {
                _SelectedRegion = value;
                OnPropertyChanged("SelectedRegion");
            }
        }
        public string SearchText
        {
            get
            {
                return _SearchText;
            }
            set
            {
                _SearchText = value;
                OnPropertyChanged("SearchText");
            }
        }
        public ObservableCollection<Region> AllRegions
        {
            get
            {
                return _AllRegions;
            }
            set
            {
                _AllRegions = value;
                OnPropertyChanged("AllRegions");
            }
        }
        public ObservableCollection<Region> FavoriteRegions
        {
            get
            {
                return _FavoriteRegions;
            }
            set
            {
                _FavoriteRegions = value;
                OnPropertyChanged("FavoriteRegions");
            }
        }
        /// <summary>
        /// The setter raises no notice; FilterSearchPattern announces this property itself once the
        /// new collection is filled.
        /// </summary>
        public ObservableCollection<Region> SearchListedRegions
        {
            get
            {
                return _SearchListedRegions;
            }
            set
            {
                _SearchListedRegions = value;
            }
        }
        /// <summary>
        /// Reads the field directly; it is non-null because the constructor runs ReloadServerLists
        /// before anything else can read it.
        /// </summary>
        public bool AnyFavoritedRegions
        {
            get
            {
                return _FavoriteRegions.Count > 0;
            }
        }
        /// <summary>
        /// True only when something is picked and it differs (by Equals) from the confirmed region:
        /// nothing picked gives false, a pick with nothing confirmed gives true, and a pick equal
        /// to the confirmed region gives false.
        /// </summary>
        public bool ValidSelection
        {
            get
            {
                if (ConfirmedSelectedRegion == null)
                {
                    if (SelectedRegion == null)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    if (SelectedRegion == null)
                    {
                        return false;
                    }
                    return !SelectedRegion.Equals(ConfirmedSelectedRegion);
                }
            }
        }

        /// <summary>
        /// Ids of title regions whose sub-lists are open; ReloadServerLists reads it to restore
        /// expansion, and Instance empties it when state selection is off.
        /// </summary>
        List<string> expandedRegions = new List<string>();

        /// <summary>
        /// Private constructor: order matters here. The favorites collection must exist before
        /// ReloadServerLists calls Contains on it, and the initial selection needs the rebuilt
        /// lists.
        /// </summary>
        private RegionSelection()
        {
            // Initialize favorites list if null.
            if (Properties.Settings.Default.VPN_FavoriteRegions == null)
            {
                Properties.Settings.Default.VPN_FavoriteRegions = new System.Collections.Specialized.StringCollection();
            }

            ReloadServerLists();

            if (ConfirmedSelectedRegion == null)
            {
                // With nothing confirmed, Fastest is picked and confirmed at once, which also
                // starts a VPN connection through ConfirmRegionSelection.
                SelectedRegion = Fastest;
                SelectedRegion.IsSelected = true;
                ConfirmRegionSelection();
            }
            else
            {
                // Restores the confirmed choice; since Fastest starts with IsSelected true, its
                // flag is cleared when another region was confirmed.
                SelectedRegion = ConfirmedSelectedRegion;
                if (SelectedRegion.RegionName != "Fastest")
                {
                    Fastest.IsSelected = false;
                }
            }

            // Subscribed after the first load, so later scan results rebuild AllRegions and
            // FavoriteRegions.
            VpnService.Instance.ServersChanged += ReloadServerLists;

            // If we're already connect, try refresh lists in case the ping times changed
            if (VpnService.Instance.Connected)
            {
                // Runs the reload on a thread-pool thread, so the constructor does not wait for
                // it.
                Task.Run(VpnService.Instance.ReloadServers);
            }
        }

        /// <summary>
        /// This reloads the AllRegions list with the most recent server scan results.
        /// Each region gets a FastestOfRegion sub-region followed by its server locations sorted by name.
        /// Favorites will be re-added.
        /// Also sorts the AllRegions list and moves United States to index 0.
        /// </summary>
        private void ReloadServerLists()
        {
            // If the service has no server list, regions stays empty, and both AllRegions and
            // FavoriteRegions end up empty.
            List<Region> regions = new List<Region>();

            var servers = VpnService.Instance.Servers_StaleFresh;

            if (servers != null)
            {
                // Groups servers by country name; each key becomes one title region in the loop
                // below.
                var serverBuckets = new Dictionary<string, List<ServerModel>>();
                var statesCountries = new Dictionary<string, List<ServerModel>>();

                // Create buckets from servers
                foreach (var server in servers)
                {
                    var country = server.datacenter.countryName;

                    if (!serverBuckets.ContainsKey(country))
                    {
                        serverBuckets.Add(country, new List<ServerModel>());
                    }
                    serverBuckets[country].Add(server);

                    if (!statesCountries.ContainsKey(server.datacenter.countryName + "_" + server.datacenter.state))
                    {
                        statesCountries.Add(server.datacenter.countryName + "_" + server.datacenter.state, new List<ServerModel>());
                    }
                    statesCountries[server.datacenter.countryName + "_" + server.datacenter.state].Add(server);
                }

                // Create subregions from buckets
                foreach (var bucket in serverBuckets)
                {
                    // Title region for a country. Its Code comes from the first server in the
                    // bucket, and IsFastest copies the state-selection setting, which later makes
                    // FavoriteToggle treat the title like a fastest entry when that setting is on.
                    Region region = new Region() { RegionName = bucket.Key, SubRegionName = "", Code = bucket.Value[0].datacenter.country, IsFastest = SettingsService.Instance.StateSelection, FastestOfRegion = false, AreSubRegionsVisible = false, IsTitle = true, SubRegions = new ObservableCollection<Region>() };

                    // Selection and expansion are restored by Equals and by Id, because every
                    // rebuild creates fresh Region objects.
                    region.IsSelected = region.Equals(ConfirmedSelectedRegion);

                    region.AreSubRegionsVisible = expandedRegions.Contains(region.Id);

                    // Add sub regions that are the fastest sub region options.
                    region.SubRegions.Add(new Region()
                    {
                        RegionName = region.RegionName,
                        SubRegionName = region.SubRegionName,
                        Code = region.Code,
                        IsFastest = true,
                        FastestOfRegion = true,
                        AreSubRegionsVisible = false,
                        IsTitle = false,
                    });

                    // Add sub regions that are the actual server locations.
                    foreach (Region subRegion in bucket.Value
                        .Select(s => new Region()
                        {
                            RegionName = bucket.Key,
                            SubRegionName = s.datacenter.state,
                            Code = s.datacenter.country,
                            IsFastest = false,
                            FastestOfRegion = false,
                            AreSubRegionsVisible = false,
                            IsTitle = false
                        })
                        .DistinctBy(sr => sr.SubRegionName)
                        .OrderBy(s => s.SubRegionName)
                        .ToList())
                    {
                        // One entry per distinct state name, keeping the first server seen for it
                        // and sorted by state name after the fastest entry; servers in states B,
                        // A, A give entries A and B.
                        region.SubRegions.Add(subRegion);
                    }

                    // Set selected bool value
                    foreach (var reg in region.SubRegions)
                    {
                        // Covers the fastest-of-region entry as well, so a confirmed "fastest in
                        // country" choice is shown as selected.
                        reg.IsSelected = reg.Equals(ConfirmedSelectedRegion);
                    }

                    regions.Add(region);
                }
            }

            // Re-add favorites
            FavoriteRegions = new ObservableCollection<Region>();

            // FavoriteRegions is rebuilt from scratch in the order the regions were built, before
            // the sort below is applied.
            foreach (Region r in regions)
            {
                if (Properties.Settings.Default.VPN_FavoriteRegions.Contains(r.Id))
                {
                    r.IsFavorite = true;
                    FavoriteRegions.Add(r);
                }

                // Add favorited sub regions if it's enabled
                if (SettingsService.Instance.StateSelection && r.SubRegions != null)
                {
                    foreach (Region sr in r.SubRegions)
                    {
                        // The fastest-of-region entry is never stored on its own; it only mirrors
                        // its title's favorite flag, since FavoriteToggle saves the title's Id for
                        // it.
                        if (sr.IsFastest)
                        {
                            // Make sure the pinned states is pinned if the option is checked.
                            sr.IsFavorite = r.IsFavorite;
                            continue;
                        }

                        // State entries are favorites only when their own Id is saved and state
                        // selection is on; otherwise saved state Ids are ignored.
                        if (Properties.Settings.Default.VPN_FavoriteRegions.Contains(sr.Id))
                        {
                            sr.IsFavorite = true;
                            FavoriteRegions.Add(sr);
                        }
                    }
                }
            }

            // Move USA to the first element if it isn't.
            int usaIndex = regions.FindIndex(region => region.RegionName == "United States");

            // FindIndex returns -1 when there is no such name. For example, [Canada, United
            // States, Austria] has United States removed, the rest sorted by Region's own
            // ordering, and United States put back at index 0.
            if (0 <= usaIndex && usaIndex < regions.Count)
            {
                Region usa = regions.ElementAt(usaIndex);
                regions.RemoveAt(usaIndex);
                regions.Sort();
                regions.Insert(0, usa);
            }
            else
            {
                // Just sort normally
                regions.Sort();
            }

            // A new collection replaces the old one, so the setter's notice rebinds the whole
            // list.
            AllRegions = new ObservableCollection<Region>(regions);
        }


        /// <summary>
        /// Toggles the visibility of the sub-region list for the provided region.
        /// </summary>
        /// <param name="region"></param>
        public void ExpandSubRegions(Region region)
        {
            // Do this in two steps so it isn't looping through the list twice in case we forgot to break.
            foreach (Region r in AllRegions)
            {
                if (r.Equals(region))
                {
                    r.AreSubRegionsVisible = true;
                    break;
                }
            }
            // The Id is recorded so the open state survives the next ReloadServerLists, which
            // Instance triggers on every access.
            expandedRegions.Add(region.Id);

            // The collection object itself is unchanged, so AllRegions is re-announced to make
            // bindings re-read the flags on its items.
            OnPropertyChanged("AllRegions");
        }

        /// <summary>
        /// Mirror of ExpandSubRegions: hides the sub-list and forgets the Id, so later rebuilds
        /// leave the title closed.
        /// </summary>
        public void CollapseSubRegions(Region region)
        {
            foreach (Region r in AllRegions)
            {

                if (r.Equals(region))
                {
                    r.AreSubRegionsVisible = false;
                    break;
                }
            }
            expandedRegions.Remove(region.Id);
            OnPropertyChanged("AllRegions");
        }

        /// <summary>
        /// Flips the favorite flag and keeps each title and its fastest-of-region entry in step.
        /// When the toggled entry is a fastest entry, the title is stored instead, and the change
        /// is saved to application settings at once.
        /// </summary>
        public void FavoriteToggle(Region region)
        {
            region.IsFavorite = !region.IsFavorite;

            // Title is favorites and self is favoritable, change state of title
            if (region.FastestOfRegion)
            {
                // Matches the title by DisplayName rather than Equals, because the fastest entry
                // shares its country name with its title; First throws if no title matches.
                AllRegions.First(reg => reg.IsTitle && reg.DisplayName == region.DisplayName).IsFavorite = region.IsFavorite;
            }

            // Self is Title, and is favoritable, change state of component
            if (region.IsTitle)
            {
                // Every title built by ReloadServerLists has exactly one FastestOfRegion entry, so
                // this lookup finds it.
                region.SubRegions.First(reg => reg.FastestOfRegion).IsFavorite = region.IsFavorite;
            }

            // If component is Fastest, change state of title and look for favorite options in title
            if (region.IsFastest)
            {
                // Redirects to the title so the saved Id and the FavoriteRegions entry are the
                // country's, not the sub-entry's. With state selection on, titles have IsFastest
                // set as well and resolve to themselves.
                region = AllRegions.First(reg => reg.IsTitle && reg.DisplayName == region.DisplayName);
            }

            if (region.IsFavorite)
            {
                FavoriteRegions.Add(region);
                Properties.Settings.Default.VPN_FavoriteRegions.Add(region.Id);
            }
            else
            {
                FavoriteRegions.Remove(region);
                Properties.Settings.Default.VPN_FavoriteRegions.Remove(region.Id);
            }

            // Saved immediately so favorites persist even if the app closes before any other
            // settings write.
            Properties.Settings.Default.Save();

            OnPropertyChanged("AllRegions");
            OnPropertyChanged("FavoriteRegions");
            OnPropertyChanged("AnyFavoritedRegions");
        }

        /// <summary>
        /// Changes only the pending selection: every flag is cleared, then the given region is
        /// marked. ValidSelection then tells whether confirming would change anything.
        /// </summary>
        public void RegionSelectionChanged(Region region)
        {
            // Deselect all
            foreach (Region r in AllRegions)
            {
                r.IsSelected = false;
                foreach (Region s in r.SubRegions)
                {
                    s.IsSelected = false;
                }
            }

            // Fastest is not in AllRegions, so the loop above cannot clear it.
            Fastest.IsSelected = false;

            SelectedRegion = region;
            SelectedRegion.IsSelected = true;

            OnPropertyChanged("FavoriteRegions");
            OnPropertyChanged("ValidSelection");
            OnPropertyChanged("SelectedRegion");
            OnPropertyChanged("AllRegions");
        }

        /// <summary>
        /// Rebuilds SearchListedRegions as a case-insensitive literal substring match against
        /// display names.
        /// </summary>
        public void FilterSearchPattern(string SearchPattern)
        {
            SearchText = SearchPattern;
            // On empty input the previous results are left in place and only re-announced.
            if (string.IsNullOrEmpty(SearchText))
            {
                OnPropertyChanged("SearchListedRegions");
                return;
            }

            // Backslashes are stripped first, so "Ne\w" searches for "New".
            while (SearchPattern.Contains(@"\"))
            {
                SearchPattern = SearchPattern.Remove(SearchPattern.IndexOf(@"\"), 1);
            }

            SearchListedRegions = new ObservableCollection<Region>();

            // Regex.Escape makes characters such as "." or "(" match literally.
            Regex r = new Regex(Regex.Escape(SearchPattern), RegexOptions.IgnoreCase);

            foreach (Region reg in AllRegions)
            {
                if (r.IsMatch(reg.DisplayName))
                {
                    SearchListedRegions.Add(reg);
                }

                // Don't search sub regions if the setting is killed
                if (SettingsService.Instance.StateSelection)
                {
                    // Sub-regions are searched only when state selection is on, and fastest
                    // entries are skipped, so each state appears once under its own name.
                    foreach (Region sr in reg.SubRegions)
                    {
                        if (r.IsMatch(sr.DisplayName) && !sr.IsFastest)
                        {
                            SearchListedRegions.Add(sr);
                        }
                    }
                }
            }

            OnPropertyChanged("SearchListedRegions");
        }

        /// <summary>
        /// Only resets the text; SearchListedRegions is not cleared here.
        /// </summary>
        public void ClearSearchText()
        {
            SearchText = "";
            OnPropertyChanged("SearchText");
        }

        /// <summary>
        /// Being async void, callers cannot await the connection attempt or observe its failure.
        /// </summary>
        public async void ConfirmRegionSelection()
        {
            if (SelectedRegion == null)
            {
                MessageBox.Show("You must first select a server", "Conneciton error");
                return;
            }

            // The choice is stored in InfoService before the connection is started.
            ConfirmSelectedRegion(SelectedRegion);
            await VpnService.ConnectToVPN();
        }

        /// <summary>
        /// Lazily creates the singleton. Every access also rebuilds the lists, and the first access
        /// builds them twice, once in the constructor and once here. With state selection off, the
        /// expanded titles are forgotten first.
        /// </summary>
        public static RegionSelection Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new RegionSelection();
                }

                if (!SettingsService.Instance.StateSelection)
                {
                    _Instance.expandedRegions = new List<string>();
                }

                // Force a call to get latest regions
                _Instance.ReloadServerLists();

                return _Instance;
            }
        }
    }

    /// <summary>
    /// Returns Visible when the value is null, empty or not a string at all (as yields null), and
    /// Collapsed for any non-empty string; converting back is not supported.
    /// </summary>
    public class NoTextContentToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(value as string))
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Trims text so that it plus "..." fits under 140 device-independent pixels, measured in Inter
    /// Medium at size 14 from the app's bundled fonts. Text that fits is returned unchanged.
    /// </summary>
    public class StringShorteningConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // A non-string value makes the cast throw, and a null value makes Length throw;
                // both land in the catch, which returns the value as given.
                string text = (string)value;

                FontFamily fontFamily = new FontFamily(new Uri("pack://application:,,,/RensaRix;component/Assets/Fonts", UriKind.Absolute), "Inter");

                double fontSize = 14;
                int maxStrLength = text.Length;
                // The ellipsis width is measured once and added to every candidate prefix width
                // below.
                double ellipsesLength = new FormattedText("...", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(fontFamily, FontStyles.Normal, FontWeights.Medium, FontStretches.Normal), fontSize, Brushes.Black, new NumberSubstitution(), TextFormattingMode.Display, VisualTreeHelper.GetDpi(new UIElement()).PixelsPerDip).Width;
                double maxWidth = 140;

                // Shortens one character at a time from the full length. The full text is also
                // tested with the ellipsis width added, so text that would fit alone but not with
                // "..." still gets cut.
                for (; maxStrLength >= 0; maxStrLength--)
                {
                    FormattedText ft = new FormattedText(text.Substring(0, maxStrLength), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(fontFamily, FontStyles.Normal, FontWeights.Medium, FontStretches.Normal), fontSize, Brushes.Black, new NumberSubstitution(), TextFormattingMode.Display, VisualTreeHelper.GetDpi(new UIElement()).PixelsPerDip);
                    if (ft.Width + ellipsesLength < maxWidth)
                    {
                        break;
                    }
                }

                // Only when the full text passed the test is it returned without an ellipsis; for
                // example, if 22 of 30 characters fit, the first 22 plus "..." is returned.
                if (maxStrLength == text.Length)
                {
                    return text;
                }

                return text.Substring(0, maxStrLength) + "...";
            }
            catch (Exception)
            {
                // Covers the bad-input cases above and the case where even the empty prefix fails:
                // the counter then reaches -1, and Substring throws.
                return value;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
