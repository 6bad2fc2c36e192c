/*
 * Lists how a sign-in was made: with a password, with a token, or unknown.
 */
namespace ElraVio.Vcp.Services
{
    public enum SignInKind
    {
        WITH_PASSWORD,
        WITH_TOKEN,
        UNKNOWN
    }
}
