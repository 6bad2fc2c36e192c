/*
 * Lists sign-in outcomes: success, incorrect credentials, error, inactive subscription,
 * unauthorized and no connection.
 */
using ElraVio.Vcp.Services.Network;

namespace ElraVio.Vcp.Services
{
    public enum SignInStatus
    {
        OK,
        INCORRECT,
        ERROR,
        SUBSCRIPTION_INACTIVE,
        UNAUTHORIZED,
        NO_CONNECTION
    }
}
