namespace RensaRix.Models;

public enum SubscriptionSate
{
    Undetermined,
    Active,
    Expired,
}
