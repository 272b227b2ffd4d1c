/*
 * Groups servers under a country name and distance. Servers starts empty, and only Name is a
 * property, so only Name can serve as a WPF binding source.
 */
using System.Windows.Controls;
using RensaRix.ViewModels.Vpn;
using RensaRix.Views.Vpn;

namespace RensaRix.Models;

public class CountryModel
{
    public string Name { get; set; }
    public double Distance;
    public List<ServerModel> Servers = new();
    public CountryModel(string name, double distance)
    {
        Name = name;
        Distance = distance;
    }

}
