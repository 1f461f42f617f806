/*
 * Signs users in and out by writing or removing the token in local storage and then telling the
 * state provider to re-read it. The current user is always derived from storage through the
 * provider, so it reflects whatever token is stored at that moment.
 */
using System.Net.Http.Json;
using System.Security.Claims;
using admin_web.Client.Infrastructure.Authentication;
using admin_web.Client.Infrastructure.Extensions;
using admin_web.Client.Shared.Constants.Storage;
using admin_web.Shared.Wrapper;
using Blazored.LocalStorage;

namespace admin_web.Client.Infrastructure.Managers.Identity.Authentication
{
    public class AuthenticationManager : IAuthenticationManager
    {
        private readonly HttpClient _httpClient;
        private readonly ILocalStorageService _localStorage;
        private readonly BlazorHeroStateProvider _stateProvider;

        public AuthenticationManager(HttpClient httpClient, ILocalStorageService localStorage, BlazorHeroStateProvider stateProvider)
        {
            _httpClient = httpClient;
            _localStorage = localStorage;
            _stateProvider = stateProvider;
        }

        /// <summary>
        /// Asks the server for a token; on success keeps it in local storage and signs the user in.
        /// </summary>
        public async Task<IResult> Login(string email, string password)
        {
            // The credentials are posted as a JSON object with email and password fields. On
            // success, the result's Data is the token string.
            var result = await (await _httpClient.PostAsJsonAsync("api/identity/token", new { email, password })).ToResult<string>();
            if (result.Succeeded)
            {
                // The token is stored before NotifyChanged, so the state the provider re-reads
                // already includes it.
                await _localStorage.SetItemAsStringAsync(StorageConstants.Local.AuthToken, result.Data);
                _stateProvider.NotifyChanged();
            }
            return result;
        }

        public async Task Logout()
        {
            // After removal the provider finds no token and reports an anonymous user.
            await _localStorage.RemoveItemAsync(StorageConstants.Local.AuthToken);
            _stateProvider.NotifyChanged();
        }

        public async Task<ClaimsPrincipal> CurrentUser() => (await _stateProvider.GetAuthenticationStateAsync()).User;
    }
}
