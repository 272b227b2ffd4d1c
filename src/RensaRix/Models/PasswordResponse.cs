/*
 * Result holder with a nullable forgotPassword flag, which stays null when unset.
 */
namespace RensaRix.Models;

public class PasswordResponse
{
    public bool? forgotPassword;
}
