/*
 * Defines the Microsoft identity sign-in contract: interactive authentication, silent token
 * acquisition and logout on a given public client application, with the first two taking scopes.
 */
using altavel.Services.Implementations;
using Microsoft.Identity.Client;
using System.Threading.Tasks;

namespace altavel.Services.Interfaces
{
    public interface IADAuth
    {
        Task<AuthenticationInfo> AuthenticateAsync(IPublicClientApplication _pca, string[] _scopes);
        Task<AuthenticationInfo> AcquireTokenSilent(IPublicClientApplication _pca, string[] _scopes);
        Task Logout(IPublicClientApplication _pca);
    }
}
