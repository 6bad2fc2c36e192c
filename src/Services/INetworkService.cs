/*
 * Contract for account and network calls: sign in with a password synchronously or asynchronously,
 * sign in without arguments, sign up, sign out, reset a password and create HttpClient instances
 * with a short or normal timeout. It also fetches QR request data and polls file and selfie URLs
 * under a cancellation token with an optional status callback; PollFileUrl defaults times to 0 and
 * delay to 5000.
 */
using System;
using System.Management;
using System.Net.Http;
using System.Threading.Tasks;
using ElraVio.Vcp.Services.Network;
using DotNetOpenAuth.OAuth2;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json;
using Prism.Events;

namespace ElraVio.Vcp.Services
{
    /// <summary>
    /// Represents a service for interacting with the licensing
    /// </summary>
    public interface INetworkService
    {
        void SignOut();

        bool IsLoggedIn { get; }
        HttpClient GetNewHttpClient(bool shortTimeout);

        SignInStatus SignInWithPwd(string userName, string pwd);
        Task<SignInResult> SignInWithPwdAsync(string userName, string pwd);
        Task<SignInResult> SignInAsync();
        string Login { get; }
        void SignUp();
        void ForgotPwd(string email);

        Task<QrRequestData> GetQrCodeData(System.Threading.CancellationToken cancellationToken);
        Task<byte[]> PollFileUrl(string fileUrl, System.Threading.CancellationToken cancellationToken, Action statusChanged = null, int times = 0, int delay = 5000);
        Task<bool> PollSelfieDetails(string fileUrl, System.Threading.CancellationToken cancellationToken, Action statusChanged = null);
    }
}
