/*
 * Code-behind for the VPN region picker, bound to the region selection view model read from the
 * dashboard's current view model. Each handler takes the Region from the clicked element's
 * DataContext and hands it to that view model to expand or collapse sub-regions, toggle a
 * favourite, or select it. Search text is passed to the view model for filtering on every change.
 * Back clears an active search first and only leaves for the VPN view on a later press. Confirm
 * commits the selection and returns to the VPN view at once.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RensaRix.Models;
using static RensaRix.Shared.Utilities;
using RensaRix.ViewModels;
using RensaRix.ViewModels.Vpn;

namespace RensaRix.Views.Vpn
{
    /// <summary>
    /// Interaction logic for RegionSelection.xaml
    /// </summary>
    public partial class RegionSelection : UserControl
    {
        private RensaRix.ViewModels.Vpn.RegionSelection viewModel;

        public RegionSelection()
        {
            InitializeComponent();
            viewModel = Dashboard.Instance.DashboardCurrentViewModel as ViewModels.Vpn.RegionSelection;
            DataContext = viewModel;
        }
        
        private void BackToVPN_Click(object sender, RoutedEventArgs e)
        {
            // With search text present, back clears it and stays here. For example, after typing
            // "de", the first back restores the full list and a second back leaves.
            if (viewModel.SearchText != null && viewModel.SearchText.Count() > 0)
            {
                viewModel.ClearSearchText();
                return;
            }
            Dashboard.Instance.CurrentView = DashboardViews.VPN;
        }
        
        private void ToggleExpansionClick(object sender, RoutedEventArgs e)
        {
            if (sender is not CheckBox checkbox)
            {
                return;
            }

            // IsChecked is a nullable bool, so an indeterminate (null) state is treated like
            // unchecked and collapses the region.
            if (checkbox.IsChecked.HasValue && checkbox.IsChecked.Value)
            {
                ExpandSubRegions(sender, e);
                return;
            }

            CollapseSubRegions(sender, e);
        }

        private void ExpandSubRegions(object sender, RoutedEventArgs e)
        {
            var clickedCheckbox = (sender as CheckBox)!;
            var region = (Region) clickedCheckbox!.DataContext;
            viewModel.ExpandSubRegions(region);
        }

        private void CollapseSubRegions(object sender, RoutedEventArgs e)
        {
            var clickedCheckbox = (sender as CheckBox)!;
            var region = (Region) clickedCheckbox!.DataContext;
            viewModel.CollapseSubRegions(region);
        }

        private void RefreshAllRegions(object sender, DependencyPropertyChangedEventArgs e)
        {
            AllRegionsItemsControl.InvalidateVisual();
        }

        private void ToggleFavorited(object sender, RoutedEventArgs e)
        {
            var region = (((Components.FavouriteStar) sender)).DataContext as Region;
            // The offset is saved before toggling. When the region ends up favourited, the view
            // scrolls 64 further down, otherwise 64 up. For example, favouriting from offset 300
            // scrolls to 364.
            double offset = RegionsScrollViewer.VerticalOffset;
            viewModel.FavoriteToggle(region);
            RegionsScrollViewer.ScrollToVerticalOffset(offset + (region.IsFavorite ? 64 : -64));
        }
        
        private void RegionButtonClicked(object sender, RoutedEventArgs e)
        {
            var region = (((Button) sender)).DataContext as Region;
            viewModel.RegionSelectionChanged(region);
        }

        private void SearchSourceTextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                var searchText = textBox.Text;
                viewModel.FilterSearchPattern(searchText);
            }
        }

        private void Confirm_Clicked(object sender, RoutedEventArgs e)
        {
            viewModel.ConfirmRegionSelection();
            Dashboard.Instance.CurrentView = DashboardViews.VPN;
        }
    }
}
