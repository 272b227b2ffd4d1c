/*
 * Describes an IP lookup result: address, country code and name, state, city, ISP and an isSecure
 * flag. Because the constructor's parameter order differs from the property order, positional
 * callers must follow the constructor. CurrentIpResponse wraps one instance under currentIp.
 */
namespace RensaRix.Models;

public class CurrentIpModel
{
    public string ip { get; set; }
    public string country { get; set; }
    public string state { get; set; }
    public string city { get; set; }
    public string countryName { get; set; }
    public bool isSecure { get; set; }
    public string isp { get; set; }
    public CurrentIpModel(string ip, string countryName, bool isSecure, string isp, string country, string state, string city)
    {
        this.ip = ip;
        this.countryName = countryName;
        this.isSecure = isSecure;
        this.isp = isp;
        this.country = country;
        this.state = state;
        this.city = city;
    }
}

public class CurrentIpResponse
{
    public CurrentIpModel currentIp;
}
