/*
 * Shows a persistent notice once browser script reports that a newer build of the app is
 * available, and reloads the page when the notice is clicked. On initialization the component
 * hands script a reference to itself. Script later calls OnUpdateAvailable through that reference,
 * which sets a flag and requests a render. The render pass emits no markup of its own and only
 * queues the snackbar while the flag is set. Dispose releases the reference so script can no
 * longer call back into this instance.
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
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using System.Net.Http;
using System.Threading.Tasks;

namespace admin_web.Client.Shared
{
    [Authorize]
    public class UpdateAvailableDetector : ComponentBase, System.IDisposable
    {
        /// <summary>
        /// Set only by the script callback and never cleared, so once true every later render takes
        /// the snackbar branch.
        /// </summary>
        private bool _newVersionAvailable;
        /// <summary>
        /// Null until registration runs; Dispose uses a null-conditional call, so disposing before
        /// initialization has created it does nothing.
        /// </summary>
        private DotNetObjectReference<UpdateAvailableDetector> _objectReference;

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // The render tree is built by hand rather than from markup; while no update is known
            // the tree stays empty.
            if (_newVersionAvailable)
            {
                _snackBar.Add("신규버전 릴리즈! \n여기를 누르면 신규 버전으로 업데이트 됩니다.", Severity.Error, config =>
                {
                    // RequireInteraction keeps the notice on screen until the user acts on it, and
                    // no close icon is offered to dismiss it.
                    config.RequireInteraction = true;
                    config.ShowCloseIcon = false;
                    config.HideTransitionDuration = 500;
                    config.ShowTransitionDuration = 500;
                    config.ActionColor = Color.Primary;
                    // Reloads the whole browser page through the JS runtime rather than navigating
                    // within the app.
                    config.Onclick = async snackbar => { await _jsRuntime.InvokeVoidAsync("window.location.reload"); };
                });
            }
        }

        /// <summary>
        /// Runs once per component instance, so script receives one reference for each mounted
        /// detector.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await RegisterForUpdateAvailableNotification();
        }

        private async Task RegisterForUpdateAvailableNotification()
        {
            // Script keeps this object reference and calls OnUpdateAvailable on it when the
            // browser reports a new version, until Dispose releases it.
            _objectReference = DotNetObjectReference.Create(this);
            await _jsRuntime.InvokeAsync<object>("registerForUpdateAvailableNotification",
                _objectReference, nameof(OnUpdateAvailable));
        }

        public void Dispose() => _objectReference?.Dispose();

        /// <summary>
        /// The exported name equals the method name, matching the name string passed to script at
        /// registration.
        /// </summary>
        [JSInvokable(nameof(OnUpdateAvailable))]
        public Task OnUpdateAvailable()
        {
            _newVersionAvailable = true;
            // The call arrives from script outside the normal render cycle, so StateHasChanged is
            // needed for BuildRenderTree to run and see the new flag.
            StateHasChanged();

            return Task.CompletedTask;
        }

        [Inject] private IJSRuntime _jsRuntime { get; set; }
        [Inject] private IKakaoMapManager _kakaoMapManager { get; set; }
        [Inject] private IDortevexPrintingManager _dortevexPrintingManager { get; set; }
        [Inject] private IDortevexPolicyManager _dortevexPolicyManager { get; set; }
        [Inject] private IDortevexSettlementManager _dortevexSettlementManager { get; set; }
        [Inject] private IDortevexOrderManager _dortevexOrderManager { get; set; }
        [Inject] private IDortevexPartnerManager _dortevexPartnerManager { get; set; }
        [Inject] private IDortevexUserManager _dortevexUserManager { get; set; }
        [Inject] private ILocalStorageService _localStorage { get; set; }
        [Inject] private IUserManager _userManager { get; set; }
        [Inject] private ClientPreferenceManager _clientPreferenceManager { get; set; }
        [Inject] private IHttpInterceptorManager _interceptor { get; set; }
        [Inject] private HttpClient _httpClient { get; set; }

        [Inject] private IDialogService _dialogService { get; set; }
        [Inject] private ISnackbar _snackBar { get; set; }
        [Inject] private IAuthorizationService _authorizationService { get; set; }

        [Inject] private BlazorHeroStateProvider _stateProvider { get; set; }
        [Inject] private NavigationManager _navigationManager { get; set; }
        [Inject] private IAccountManager _accountManager { get; set; }
        [Inject] private IAuthenticationManager _authenticationManager { get; set; }
    }
}
