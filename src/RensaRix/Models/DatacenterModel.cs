/*
 * Location record for a datacenter: name, country code and display name, state, city and a
 * distance. ServerModel builds its display Name from the name, countryName and state fields.
 */
namespace RensaRix.Models;

public class DatacenterModel
{
    public string name;
    public string country;
    public string countryName;
    public string state;
    public string city;
    public double distance;
    public DatacenterModel(string name, string country, string countryName, string state, string city, double distance)
    {
        this.name = name;
        this.country = country;
        this.countryName = countryName;
        this.state = state;
        this.city = city;
        this.distance = distance;
    }
}
