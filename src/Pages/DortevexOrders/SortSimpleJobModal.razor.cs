/*
 * Sets the destination of a simple job sort from a map address search, fills in its lot-address
 * parts, can estimate a fare, and submits the request. On start it searches the address already in
 * SimpleJobSortModel to choose the initial search result, then fills the lot fields from a
 * road-to-lot lookup. KeywordChanged does the same fill when the user picks another result.
 * GetFare prices the trip from PickupAddress to the model's address and writes the total into the
 * model. SubmitAsync sends the whole model and closes the dialog only when the call succeeds.
 */
using admin_web.Application.Requests.Urbandelivery;
using admin_web.Client.Infrastructure.Authentication;
using admin_web.Client.Infrastructure.Managers.Identity.Account;
using admin_web.Client.Infrastructure.Managers.Identity.Authentication;
using admin_web.Client.Infrastructure.Managers.Identity.Users;
using admin_web.Client.Infrastructure.Managers.Interceptors;
using admin_web.Client.Infrastructure.Managers.Preferences;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Maps;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Orders;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Partners;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Printing;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Settlement;
using admin_web.Client.Infrastructure.Managers.UrbanDelivery.Policies;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Users;
using Blazored.FluentValidation;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using System.Net.Http;
using System.Net.Http.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace admin_web.Client.Pages.DortevexOrders
{
    [Authorize]
    public partial class SortSimpleJobModal
    {
        [Inject] private IKakaoMapManager _kakaoMapManager { get; set; }
        [Inject] private IDortevexPrintingManager _dortevexPrintingManager { get; set; }
        [Inject] private IDortevexPolicyManager _dortevexPolicyManager { get; set; }
        [Inject] private IDortevexSettlementManager _dortevexSettlementManager { get; set; }
        [Inject] private IDortevexOrderManager _dortevexOrderManager { get; set; }
        [Inject] private IDortevexPartnerManager _dortevexPartnerManager { get; set; }
        [Inject] private IDortevexUserManager _dortevexUserManager { get; set; }
        [Inject] private IJSRuntime _jsRuntime { get; set; }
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

        /// <summary>
        /// Start point of the fare estimate. It defaults to an empty string and is passed to the
        /// estimate unchanged.
        /// </summary>
        [Parameter] public string PickupAddress { get; set; } = "";
        /// <summary>
        /// Start-up, result picking and GetFare all write into this one request object, and
        /// SubmitAsync sends all of it.
        /// </summary>
        [Parameter] public DortevexSimpleJobSortRequest SimpleJobSortModel { get; set; } = new();

        private FluentValidationValidator _fluentValidationValidator;

        /// <summary>
        /// Every read of this property runs validation again over all rule sets, not just the
        /// default one. It reads _fluentValidationValidator, which must be assigned first.
        /// </summary>
        private bool Validated => _fluentValidationValidator.Validate(options => { options.IncludeAllRuleSets(); });

        /// <summary>
        /// Both Cancel and SubmitAsync end the dialog through this cascaded instance.
        /// </summary>
        [CascadingParameter] private MudDialogInstance MudDialog { get; set; }

        protected override async Task OnInitializedAsync()
        {
            try
            {
                // If the search returns null or no hits, _keyword becomes an empty result rather
                // than null.
                var addr = await _kakaoMapManager.Search(SimpleJobSortModel.Address);
                _keyword = addr?.FirstOrDefault() ?? new KakaoKeywordResult();
                SimpleJobSortModel.Address = SimpleJobSortModel.Address;
                SimpleJobSortModel.Lat = SimpleJobSortModel.Lat;
                SimpleJobSortModel.Lng = SimpleJobSortModel.Lng;
                // The lookup uses the address the dialog was opened with. If it or the search
                // throws, the lot fields keep their earlier values and the error goes only to the
                // console, not to the user.
                var lotAddr = await _kakaoMapManager.RoadAddrToLotAddr(SimpleJobSortModel.Address);
                SimpleJobSortModel.LotAddress1 = lotAddr.AddrDepth1;
                SimpleJobSortModel.LotAddress2 = lotAddr.AddrDepth2;
                SimpleJobSortModel.LotAddress3 = lotAddr.AddrDepth3;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private void Cancel()
        {
            MudDialog.Cancel();
        }

        private async Task GetFare()
        {
            // The fare runs from PickupAddress to the current destination.
            var response = await _dortevexOrderManager.GetEstimatedFareAsync(PickupAddress, SimpleJobSortModel.Address);
            if (response.Succeeded)
            {
                _snackBar.Add("요금생성 성공", Severity.Success);
                // A missing fare_total becomes 0, so a successful reply without a total sets the
                // price to 0.
                SimpleJobSortModel.Price = response.Data.fare_total.GetValueOrDefault();
            }
            else
                _snackBar.Add("요금생성 실패", Severity.Error);
            // Re-renders so the new price and the snackbar result are shown right away.
            StateHasChanged();
        }

        private async Task SubmitAsync()
        {
            try
            {
                // Any exception from the call appears as an error snackbar, and the dialog stays
                // open for another try.
                var response = await _dortevexOrderManager.SortSimpleJobAsync(SimpleJobSortModel);
                if (response.Succeeded)
                {
                    // On success only the first message is shown. On failure, each message gets
                    // its own snackbar.
                    _snackBar.Add(response.Messages[0], Severity.Success);
                    MudDialog.Close();
                }
                else
                {
                    foreach (var message in response.Messages)
                    {
                        _snackBar.Add(message, Severity.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                _snackBar.Add(ex.Message, Severity.Error);
            }
        }

        /// <summary>
        /// The search result currently selected. It is set at start-up and replaced each time the
        /// user picks a result.
        /// </summary>
        private KakaoKeywordResult _keyword { get; set; }

        private async Task KeywordChanged(KakaoKeywordResult result)
        {
            try
            {
                _keyword = result;
                // Address and coordinates are set before the lot lookup, so they keep the new pick
                // even if the lookup fails.
                SimpleJobSortModel.Address = result.Address;
                SimpleJobSortModel.Lat = result.Lat;
                SimpleJobSortModel.Lng = result.Lng;
                var lotAddr = await _kakaoMapManager.RoadAddrToLotAddr(result.Address);
                SimpleJobSortModel.LotAddress1 = lotAddr.AddrDepth1;
                SimpleJobSortModel.LotAddress2 = lotAddr.AddrDepth2;
                SimpleJobSortModel.LotAddress3 = lotAddr.AddrDepth3;
            }
            catch (Exception ex)
            {
                // If the lot lookup fails, the lot fields are cleared instead of keeping values
                // from an earlier address, and the failure is shown. The address and coordinates
                // set above are kept.
                _snackBar.Add(ex.Message, Severity.Error);
                SimpleJobSortModel.LotAddress1 = null;
                SimpleJobSortModel.LotAddress2 = null;
                SimpleJobSortModel.LotAddress3 = null;

            }
        }
    }
}
