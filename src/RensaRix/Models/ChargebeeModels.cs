/*
 * Billing data types for the Chargebee service. The two enums name price period units and
 * subscription statuses. The classes model a customer's primary payment source, an item price, and
 * a subscription with its statuses, price, items and date range. Each class stores its constructor
 * arguments in public fields without checking them.
 */
using Newtonsoft.Json;

namespace RensaRix.Models;

public enum ChargebeePeriodUnit
{
    /// <summary>
    /// Each member's JsonProperty name is identical to its own upper-case member name.
    /// </summary>
    [JsonProperty(PropertyName = "DAY")]
    DAY,
    [JsonProperty(PropertyName = "WEEK")]
    WEEK,
    [JsonProperty(PropertyName = "MONTH")]
    MONTH,
    [JsonProperty(PropertyName = "YEAR")]
    YEAR,
}

public enum ChargebeeSubscriptionStatus
{
    [JsonProperty(PropertyName = "FUTURE")]
    FUTURE,
    [JsonProperty(PropertyName = "IN_TRIAL")]
    IN_TRIAL,
    [JsonProperty(PropertyName = "ACTIVE")]
    ACTIVE,
    [JsonProperty(PropertyName = "NON_RENEWING")]
    NON_RENEWING,
    [JsonProperty(PropertyName = "PAUSED")]
    PAUSED,
    [JsonProperty(PropertyName = "CANCELLED")]
    CANCELLED,
}
public class ChargebeeCustomerModel
{
    public ChargebeePaymentModel primaryPaymentSource;
    public ChargebeeCustomerModel(ChargebeePaymentModel primaryPaymentSource)
    {
        this.primaryPaymentSource = primaryPaymentSource;
    }
}

public class ChargebeeItemPriceModel
{
    public string name;
    /// <summary>
    /// The duration of the subscription, in the unit specified by the periodUnit property.
    /// </summary>
    public int period;
    /// <summary>
    /// Read together with period: for example, period 3 with MONTH describes a three-month term,
    /// and period 1 with YEAR a one-year term.
    /// </summary>
    public ChargebeePeriodUnit periodUnit;
    public ChargebeeItemPriceModel(string name, int period, ChargebeePeriodUnit periodUnit)
    {
        this.name = name;
        this.period = period;
        this.periodUnit = periodUnit;
    }
}

public class ChargebeePaymentModel
{
    public string type;
    /// <summary>
    /// Card and PayPal details are kept as separate string-keyed dictionaries next to the type
    /// string, and neither is checked against type here.
    /// </summary>
    public Dictionary<string, string> card;
    public Dictionary<string, string> paypal;
    public ChargebeePaymentModel(string type, Dictionary<string, string> card, Dictionary<string, string> paypal)
    {
        this.type = type;
        this.card = card;
        this.paypal = paypal;
    }
}

public class ChargebeeSubscriptionModel
{
    public ChargebeeSubscriptionStatus status;
    public string currencyCode;
    /// <summary>
    /// Nullable, so a subscription can carry no next billing date at all.
    /// </summary>
    public DateTime? nextBillingAt;
    /// <summary>
    /// Unlike the other fields, this one is capitalized, and it is stored as a double with its
    /// currency held separately in currencyCode.
    /// </summary>
    public double FinalPrice;
    public List<ChargebeeItemPriceModel> itemPrices;
    /// <summary>
    /// A DateTimeRangeModel whose finish may be null, while its start is always set.
    /// </summary>
    public DateTimeRangeModel period;
    public ChargebeeSubscriptionModel(ChargebeeSubscriptionStatus status, string currencyCode, DateTime? nextBillingAt, double FinalPrice, List<ChargebeeItemPriceModel> itemPrices, DateTimeRangeModel period)
    {
        this.status = status;
        this.currencyCode = currencyCode;
        this.nextBillingAt = nextBillingAt;
        this.FinalPrice = FinalPrice;
        this.itemPrices = itemPrices;
        this.period = period;
    }
}
