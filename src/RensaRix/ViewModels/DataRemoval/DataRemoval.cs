/*
 * Declares an empty view model that takes all its behavior from BaseViewModel.
 */
using RensaRix.Commands;
using RensaRix.Views.DataRemoval;
using RensaRix.Services;
using System.Windows;

namespace RensaRix.ViewModels.DataRemoval
{
    public class DataRemoval : BaseViewModel { }
}
