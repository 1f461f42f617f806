/*
 * Turns the JWT kept in local storage into the app's authentication state, and attaches that same
 * token to outgoing requests. On each query the provider rereads the token, decodes its payload
 * into claims, and returns an anonymous user when there are no claims or the token has expired.
 * Whoever changes the stored token must call NotifyChanged so that components query the provider
 * again. The header handler rereads storage on every request, so a new token or a removed one
 * takes effect on the next call.
 */
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using admin_web.Client.Shared.Constants.Storage;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components.Authorization;

namespace admin_web.Client.Infrastructure.Authentication
{
    /// <summary>
    /// The signed-in user is the one whose token is kept in local storage: its claims, until it expires.
    /// </summary>
    public class BlazorHeroStateProvider : AuthenticationStateProvider
    {
        private readonly ILocalStorageService _localStorage;

        public BlazorHeroStateProvider(ILocalStorageService localStorage)
        {
            _localStorage = localStorage;
        }

        public override async Task<AuthenticationState> GetAuthenticationStateAsync()
        {
            var token = await _localStorage.GetItemAsStringAsync(StorageConstants.Local.AuthToken);
            var claims = ParseClaims(token);
            var expires = claims.FirstOrDefault(c => c.Type == "exp")?.Value;
            // exp counts seconds since the Unix epoch and is compared with the current UTC time. A
            // token without exp is never treated as expired, and a token with no claims at all is
            // anonymous.
            if (claims.Count == 0 || (expires != null && DateTimeOffset.FromUnixTimeSeconds(long.Parse(expires)) < DateTimeOffset.UtcNow))
            {
                // An identity created without an authentication type reports IsAuthenticated as
                // false.
                return new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity()));
            }
            // Giving the "jwt" authentication type is what makes this identity count as
            // authenticated.
            return new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity(claims, "jwt")));
        }

        /// <summary>
        /// The pending task is handed over, so listeners await a fresh read of storage rather than
        /// a cached state.
        /// </summary>
        public void NotifyChanged() => NotifyAuthenticationStateChanged(GetAuthenticationStateAsync());

        /// <summary>
        /// The claims of a JWT's payload; an array value gives one claim per element.
        /// </summary>
        public static List<Claim> ParseClaims(string token)
        {
            var claims = new List<Claim>();
            var parts = token?.Split('.');
            // A null token or one that is not three dot-separated parts yields no claims, which
            // GetAuthenticationStateAsync treats as signed out.
            if (parts == null || parts.Length != 3) return claims;
            // JWT segments use base64url, so '-' and '_' are mapped back to the standard base64
            // alphabet before decoding.
            var payload = parts[1].Replace('-', '+').Replace('_', '/');
            // This pads to a multiple of four: a length of 10 gets (4 - 2) % 4 = 2 '=' characters
            // to reach 12, and a length of 12 gets (4 - 0) % 4 = 0.
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            using var json = JsonDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
            foreach (var property in json.RootElement.EnumerateObject())
            {
                // An array such as role: ["a","b"] becomes two claims of type role. A scalar
                // becomes one claim with the element's text, which is the raw string or the number
                // as written.
                if (property.Value.ValueKind == JsonValueKind.Array)
                    claims.AddRange(property.Value.EnumerateArray().Select(v => new Claim(property.Name, v.ToString())));
                else
                    claims.Add(new Claim(property.Name, property.Value.ToString()));
            }
            return claims;
        }
    }

    /// <summary>
    /// Sends the stored token with every request to the server.
    /// </summary>
    public class AuthenticationHeaderHandler : DelegatingHandler
    {
        private readonly ILocalStorageService _localStorage;

        public AuthenticationHeaderHandler(ILocalStorageService localStorage, HttpMessageHandler innerHandler) : base(innerHandler)
        {
            _localStorage = localStorage;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var token = await _localStorage.GetItemAsStringAsync(StorageConstants.Local.AuthToken, cancellationToken);
            if (!string.IsNullOrEmpty(token))
            {
                // The header is set only when a non-empty token exists, so signed-out requests go
                // out without Authorization.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
            // The request then continues to the inner handler supplied at construction.
            return await base.SendAsync(request, cancellationToken);
        }
    }
}
