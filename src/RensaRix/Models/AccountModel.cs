/*
 * Plain data holders for an account record, held in public mutable fields that the constructor
 * sets once. AccountModel groups the id, active flag, plan name, services, product keys, product
 * flags, billing customer, subscriptions, add-ons and usage counters. Each response class wraps
 * one AccountModel under an account field.
 */
namespace RensaRix.Models;

public class AccountModel
{
    public string id;
    public bool active;
    public string planName;
    public string[] services;
    public List<string> productKeys;
    public ProductsModel products;
    public ChargebeeCustomerModel customer;
    public List<ChargebeeSubscriptionModel> subscriptions;
    public List<string> addons;
    public UsageModel usage;

    /// <summary>
    /// The parameter order differs from the field order: planName and services come last here.
    /// Callers passing arguments by position must follow this order.
    /// </summary>
    public AccountModel(string id, bool active, List<string> productKeys, ProductsModel products, ChargebeeCustomerModel customer, List<ChargebeeSubscriptionModel> subscriptions, List<string> addons, UsageModel usage, string planName, string[] services)
    {
        this.id = id;
        this.active = active;
        this.productKeys = productKeys;
        this.products = products;
        this.customer = customer;
        this.subscriptions = subscriptions;
        this.addons = addons;
        this.usage = usage;
        this.planName = planName;
        this.services = services;
    }
}

public class AccountAccessAvailabilitiesResponse
{
    public AccountModel account;
}

public class SubscriptionAccessResponse
{
    public AccountModel account;
}
