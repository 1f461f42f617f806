/*
 * Registers everything the client pages inject: MudBlazor, local storage, localization,
 * authorization, authentication state, an authenticated HttpClient and the feature managers. Every
 * service is scoped. The token-based state provider is registered once and exposed both under its
 * own type and as AuthenticationStateProvider, so a NotifyChanged from the authentication manager
 * reaches the components that read the framework type. Every manager receives the same scoped
 * HttpClient, whose handler chain adds the stored token to each request.
 */
using admin_web.Client.Infrastructure.Authentication;
using admin_web.Client.Infrastructure.Managers.Identity.Account;
using admin_web.Client.Infrastructure.Managers.Identity.Authentication;
using admin_web.Client.Infrastructure.Managers.Identity.Users;
using admin_web.Client.Infrastructure.Managers.Interceptors;
using admin_web.Client.Infrastructure.Managers.Preferences;
using admin_web.Client.Infrastructure.Managers.UrbanDelivery.Policies;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Maps;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Orders;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Partners;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Printing;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Settlement;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Users;
using admin_web.Shared.Constants.Permission;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor.Services;

namespace admin_web.Client.Infrastructure.Extensions
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Everything the pages inject. The HttpClient talks to <paramref name="baseAddress"/> through
        /// <paramref name="innerHandler"/> (the browser's own when null), sending the signed-in user's token.
        /// </summary>
        public static IServiceCollection AddClientServices(this IServiceCollection services, string baseAddress, Func<HttpMessageHandler> innerHandler = null)
        {
            services.AddMudServices();
            services.AddBlazoredLocalStorage();
            services.AddLocalization();
            // Only one policy is defined. It passes when the user holds a claim of type
            // Permissions.ClaimType whose value equals the Products.View permission name.
            services.AddAuthorizationCore(options =>
                options.AddPolicy(Permissions.Products.View, policy => policy.RequireClaim(Permissions.ClaimType, Permissions.Products.View)));
            services.AddScoped<BlazorHeroStateProvider>();
            // The factory resolves the concrete registration, so both service types give the same
            // instance within a scope.
            services.AddScoped<AuthenticationStateProvider>(sp => sp.GetRequiredService<BlazorHeroStateProvider>());
            // The inner handler factory runs once for each HttpClient built (once per scope); when
            // it is null, a plain HttpClientHandler is used. baseAddress must be an absolute URI
            // or the Uri constructor throws. The managers' relative paths such as "api/orders"
            // resolve against it, so a base without a trailing slash drops its last path segment.
            services.AddScoped(sp => new HttpClient(new AuthenticationHeaderHandler(sp.GetRequiredService<ILocalStorageService>(), innerHandler?.Invoke() ?? new HttpClientHandler()))
            {
                BaseAddress = new Uri(baseAddress)
            });
            // The managers below all take the scoped HttpClient, so their calls carry the stored
            // token.
            services.AddScoped<IAuthenticationManager, AuthenticationManager>();
            services.AddScoped<IAccountManager, AccountManager>();
            services.AddScoped<IUserManager, UserManager>();
            services.AddScoped<IHttpInterceptorManager, HttpInterceptorManager>();
            services.AddScoped<ClientPreferenceManager>();
            services.AddScoped<IKakaoMapManager, KakaoMapManager>();
            services.AddScoped<IDortevexPrintingManager, DortevexPrintingManager>();
            services.AddScoped<IDortevexPolicyManager, DortevexPolicyManager>();
            services.AddScoped<IDortevexSettlementManager, DortevexSettlementManager>();
            services.AddScoped<IDortevexOrderManager, DortevexOrderManager>();
            services.AddScoped<IDortevexPartnerManager, DortevexPartnerManager>();
            services.AddScoped<IDortevexUserManager, DortevexUserManager>();
            return services;
        }
    }
}
