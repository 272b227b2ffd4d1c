/*
 * Identity and token fields for a user; each response type wraps one nullable AuthenticationModel,
 * under authenticate or me.
 */
namespace RensaRix.Models;

public class AuthenticationModel
{
    public string id;
    public string token;
    public string name;
    public string firstName;
    public string lastName;
    public string email;
    public bool authyEnabled;
}

public class AuthenticationResponse
{
    public AuthenticationModel? authenticate;
}

public class CurrentUserAuthDetailsResponse
{
    public AuthenticationModel? me;
}
