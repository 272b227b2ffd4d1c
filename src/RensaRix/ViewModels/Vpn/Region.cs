/*
 * Represents one VPN region or sub-region row, with favorite, fastest, selected and title flags
 * and an optional child collection. Each setter stores its field and raises notifications for
 * itself and for computed properties that depend on it, such as CheckMarkVisible after IsSelected
 * or IsTitle changes. Identity, equality and ordering all rest on the composed Id string, not on
 * Code.
 */
using Microsoft.VisualStudio.Threading;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using RensaRix.Services;
using RensaRix.Models;
using static RensaRix.Shared.Utilities;

namespace RensaRix.ViewModels.Vpn;

public class Region : BaseViewModel, IComparable<Region>
{
    #region Constructor

    public Region()
    {

    }

    #endregion

    #region Data Members/Properties

    private string _RegionName;
    public string RegionName
    {
        get { return _RegionName; }
        set { _RegionName = value; OnPropertyChanged("RegionName"); }
    }

    private string _SubRegionName;
    public string SubRegionName
    {
        get { return _SubRegionName; }
        set { _SubRegionName = value; OnPropertyChanged("SubRegionName"); }
    }

    private string _Code;
    public string Code
    {
        get { return _Code; }
        set { _Code = value; OnPropertyChanged("Code"); }
    }

    private bool _IsFavorite;
    public bool IsFavorite
    {
        get { return _IsFavorite; }
        set { _IsFavorite = value; OnPropertyChanged("IsFavorite"); }
    }

    private bool _IsFastest;
    public bool IsFastest
    {
        get { return _IsFastest; }
        set { _IsFastest = value; OnPropertyChanged("IsFastest"); }
    }

    private bool _FastestOfRegion;
    public bool FastestOfRegion
    {
        get { return _FastestOfRegion; }
        set { _FastestOfRegion = value; OnPropertyChanged("FastestOfRegion"); OnPropertyChanged("NotFastestOfRegion"); }
    }

    public bool NotFastestOfRegion => !_FastestOfRegion;

    private bool _IsSelected;
    public bool IsSelected
    {
        get { return _IsSelected; }
        set { _IsSelected = value; OnPropertyChanged("IsSelected"); OnPropertyChanged("CheckMarkVisible"); }
    }

    private bool _IsTitle;
    public bool IsTitle
    {
        get { return _IsTitle; }
        set { _IsTitle = value; OnPropertyChanged("IsTitle"); OnPropertyChanged("IsFavoritable"); OnPropertyChanged("AreSubregionsExpandable"); OnPropertyChanged("CheckMarkVisible"); }
    }

    private ObservableCollection<Region> _SubRegions;
    public ObservableCollection<Region> SubRegions
    {
        get { return _SubRegions; }
        set { _SubRegions = value; OnPropertyChanged("SubRegions"); }
    }

    private bool _AreSubRegionsVisible;
    public bool AreSubRegionsVisible
    {
        get { return _AreSubRegionsVisible; }
        set { _AreSubRegionsVisible = value; OnPropertyChanged("AreSubRegionsVisible"); }
    }

    /// <summary>
    /// These also read SettingsService.StateSelection, which no setter here announces. With state
    /// selection on, a title row expands instead of being favoritable; with it off, every row is
    /// favoritable and none expands.
    /// </summary>
    public bool IsFavoritable
    {
        get { return !IsTitle || !SettingsService.Instance.StateSelection; }
    }

    public bool AreSubregionsExpandable
    {
        get { return IsTitle && SettingsService.Instance.StateSelection; }
    }

    /// <summary>
    /// A selected row shows a check mark unless it is an expandable title row.
    /// </summary>
    public bool CheckMarkVisible
    {
        get { return IsSelected && !AreSubregionsExpandable; }
    }

    /// <summary>
    /// Orders by string comparison of Id, so rows with a sub-region sort by the sub-region name
    /// first.
    /// </summary>
    public int CompareTo(Region other)
    {
        return Id.CompareTo(other.Id);
    }

    /// <summary>
    /// Two Regions are equal when they have the same runtime type and the same Id, even as distinct
    /// objects; null or another type is never equal.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj == null || GetType() != obj.GetType())
            return false;

        if (ReferenceEquals(this, obj))
            return true;

        return Id.Equals(((Region)obj).Id);
    }

    /// <summary>
    /// SubRegionName "Texas" with RegionName "United States" gives "Texas, United States"; without
    /// a sub-region it is just the region name. ListingName differs only by reading "Fastest" for a
    /// fastest-of-region row.
    /// </summary>
    public string DisplayName =>
        (string.IsNullOrEmpty(SubRegionName) ? "" : string.Concat(SubRegionName, ", ")) + RegionName;
    public string ListingName => FastestOfRegion ? "Fastest" :
        (string.IsNullOrEmpty(SubRegionName) ? "" : string.Concat(SubRegionName, ", ")) + RegionName;
    /// <summary>
    /// For example, "Texas", "United States" and FastestOfRegion true give "Texas_United
    /// States_Fastest", so a fastest entry and the plain entry for the same place get distinct Ids.
    /// </summary>
    public string Id
    {
        get
        {
            var s = string.IsNullOrEmpty(SubRegionName) ? "" : string.Concat(SubRegionName, "_");
            var f = FastestOfRegion ? "_Fastest" : "";
            return s + RegionName + f;
        }
    }

    public ImageSource Flag
    {
        get
        {
            // Code "XX" yields no flag; any other code loads the embedded flag image named after
            // it.
            if (Code == "XX")
                return null;
            return ImageManipulation.LoadEmbeddedResource("Assets/Flags/Flag" + Code + ".png");
        }
    }
    #endregion
}
