/*
 * Product availability flags; vpn is the only flag this class models.
 */
namespace RensaRix.Models;

public class ProductsModel
{
    public bool vpn;
    public ProductsModel(bool vpn)
    {
        this.vpn = vpn;
    }
}
