/*
 * Three subscription states; Undetermined is the first member and therefore the default value.
 */
namespace RensaRix.Models;

public enum SubscriptionState
{
    Undetermined,
    Active,
    Expired,
}
