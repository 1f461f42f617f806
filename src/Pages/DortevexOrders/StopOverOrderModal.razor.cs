/*
 * Builds a stop-over delivery order in a MudBlazor dialog and submits it. Every picker setter and
 * change handler writes into the single request object _onSiteOrderModel, and SubmitAsync sends
 * that object unchanged. OnInitializedAsync first loads the hub list. The user is then chosen
 * through UserSearch, and the pickup and delivery sides are filled either from past order
 * addresses found by phone or from a keyword place pick, which also converts the road address into
 * lot address parts. GetFare reads only the two road addresses, so both should be set before it
 * runs. A successful submit closes the dialog, and other outcomes are reported in the snackbar.
 */
using Blazored.FluentValidation;

using MudBlazor;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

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

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;


using Blazored.LocalStorage;

using admin_web.Shared.Wrapper;
using admin_web.Application.Responses.UrbanDelivery;
using admin_web.Application.Requests.Urbandelivery;

namespace admin_web.Client.Pages.DortevexOrders
{
    [Authorize]
    public partial class StopOverOrderModal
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

        [CascadingParameter] private MudDialogInstance MudDialog { get; set; }

        private FluentValidationValidator _fluentValidationValidator;
        /// <summary>
        /// Runs the FluentValidation validator across all rule sets; _fluentValidationValidator
        /// must be assigned before this is read, or it throws a NullReferenceException.
        /// </summary>
        private bool Validated => _fluentValidationValidator.Validate(options => { options.IncludeAllRuleSets(); });
        /// <summary>
        /// The one shared request object: the hub, user, pickup, delivery and price members below
        /// all write into it, and SubmitAsync posts it.
        /// </summary>
        private DortevexStopOverOrderRequest _onSiteOrderModel { get; set; } = new();

        public List<DortevexHubInfoResponse> HubInfos = new();
        public DortevexHubInfoResponse HubSelected { get; set; }
        /// <summary>
        /// Setting true copies HubSelected's hubId into Via, or null if no hub is selected; setting
        /// false clears Via. Via is only refreshed here, so changing HubSelected later leaves Via
        /// unchanged until IsUseHub is assigned again.
        /// </summary>
        public bool IsUseHub { 
            get => isUseHub; 
            set
            {
                isUseHub = value;
                if (value)
                    _onSiteOrderModel.Via = HubSelected?.hubId;
                else
                    _onSiteOrderModel.Via = null;
            }
        }
        private bool isUseHub = false;

        protected override async Task OnInitializedAsync()
        {
            try
            {
                // If the call throws, or data is null so ToList throws, HubInfos keeps its initial
                // empty list, HubSelected stays null, and only the message is written to the
                // console.
                HubInfos = (await _dortevexOrderManager.GetHubInfo()).data.ToList();
                // Preselects the first hub, or null when the list is empty.
                HubSelected = HubInfos.FirstOrDefault();

                await Task.CompletedTask;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        private void Cancel()
        {
            // Closes the dialog as cancelled; nothing typed into the request is sent.
            MudDialog.Cancel();
        }

        private async Task GetFare()
        {
            // The fare is estimated from the road address strings alone; coordinates and lot parts
            // are not passed.
            var result = await _dortevexOrderManager.GetEstimatedFareAsync(_onSiteOrderModel.PickupAddr, _onSiteOrderModel.DeliveryAddr);
            if (result.Succeeded)
            {
                _snackBar.Add("요금생성 성공", Severity.Success);
                // A null fare_total becomes a price of 0, so a missing fare looks like a free
                // order rather than an error.
                _onSiteOrderModel.Price = result.Data.fare_total ?? 0;
                // Requests a re-render so the new price shows in the form.
                StateHasChanged();
            }
            else
            {
                _snackBar.Add("요금생성 실패", Severity.Error);
            }
        }

        private async Task SubmitAsync()
        {
            try
            {
                var result = await _dortevexOrderManager.CreateStopOverJobAsync(_onSiteOrderModel);
                // Success here is read from the backend result's success flag, not from a
                // Succeeded property as in the other calls.
                if (result.success)
                {
                    _snackBar.Add("주문생성성", Severity.Success);
                    MudDialog.Close();
                }
                else
                {
                    // If the result is not an IBackendResult<string>, r2 is null and reading
                    // r2.data throws, which the catch below reports by its exception message
                    // instead.
                    var r2 = result as IBackendResult<string>;
                    _snackBar.Add($"주문생성 실패:{result.statusCode}-{r2.data}", Severity.Error);
                }
            }
            catch (Exception ex)
            {
                _snackBar.Add(ex.Message, Severity.Error);
            }
        }
        private KakaoKeywordResult _pickupKeyword { get; set; }
        /// <summary>
        /// Keeps the picked place, copies its road address and coordinates, then asks for the
        /// matching lot address parts. If the conversion throws, the road address and coordinates
        /// stay set while the three lot parts are cleared and the error is shown.
        /// </summary>
        private async Task PickupChanged(KakaoKeywordResult result)
        {
            try
            {
                _pickupKeyword = result;
                _onSiteOrderModel.PickupAddr = result.Address;
                _onSiteOrderModel.PickupLat = result.Lat;
                _onSiteOrderModel.PickupLng = result.Lng;
                var address = await _kakaoMapManager.RoadAddrToLotAddr(result.Address);
                _onSiteOrderModel.PickupLotAddr1 = address.AddrDepth1;
                _onSiteOrderModel.PickupLotAddr2 = address.AddrDepth2;
                _onSiteOrderModel.PickupLotAddr3 = address.AddrDepth3;
            }
            catch (Exception ex)
            {
                _snackBar.Add(ex.Message, Severity.Error);
                _onSiteOrderModel.PickupLotAddr1 = null;
                _onSiteOrderModel.PickupLotAddr2 = null;
                _onSiteOrderModel.PickupLotAddr3 = null;
            }
        }

        private KakaoKeywordResult _deliveryKeyword { get; set; }
        /// <summary>
        /// Mirrors PickupChanged for the delivery side: road address and coordinates are kept, and
        /// only the lot parts are cleared when the conversion fails.
        /// </summary>
        private async Task DeliveryChanged(KakaoKeywordResult result)
        {
            try
            {
                _deliveryKeyword = result;

                _onSiteOrderModel.DeliveryAddr = result.Address;
                _onSiteOrderModel.DeliveryLat = result.Lat;
                _onSiteOrderModel.DeliveryLng = result.Lng;
                var address = await _kakaoMapManager.RoadAddrToLotAddr(result.Address);
                _onSiteOrderModel.DeliveryLotAddr1 = address.AddrDepth1;
                _onSiteOrderModel.DeliveryLotAddr2 = address.AddrDepth2;
                _onSiteOrderModel.DeliveryLotAddr3 = address.AddrDepth3;
            }
            catch (Exception ex)
            {
                _snackBar.Add(ex.Message, Severity.Error);
                _onSiteOrderModel.DeliveryLotAddr1 = null;
                _onSiteOrderModel.DeliveryLotAddr2 = null;
                _onSiteOrderModel.DeliveryLotAddr3 = null;
            }
        }


        #region 이용자정보
        private UserInfo _userSearchResult;
        /// <summary>
        /// Choosing a user also writes its UserIdx into the request.
        /// </summary>
        private UserInfo UserSearchResult
        {
            get
            {
                return _userSearchResult;
            }
            set
            {
                _userSearchResult = value;
                // A null value clears the user, like the address setters below.
                _onSiteOrderModel.UserIdx = value?.UserIdx ?? 0;
            }
        }
        /// <summary>
        /// Slim projection of a user search hit holding only the index, first name and mobile phone
        /// the picker shows.
        /// </summary>
        private class UserInfo
        {
            public int UserIdx { get; set; }
            public string UserName { get; set; }
            public string UserPhone { get; set; }
        }

        private async Task<IEnumerable<UserInfo>> UserSearch(string value)
        {
            // An empty query returns no suggestions without calling the server.
            if (string.IsNullOrEmpty(value))
                return Array.Empty<UserInfo>();

            var f1 = await _dortevexUserManager.GetSearchUserAsync(value, 20);
            // A failed search also yields an empty list, so the picker cannot tell no match from
            // an error.
            if (!f1.Succeeded) return Array.Empty<UserInfo>();

            // Select is deferred, so each hit is mapped only when the picker enumerates the
            // result.
            return f1.Data.Select(m =>
            {
                return new UserInfo()
                {
                    UserIdx = m.user_idx,
                    UserName = m.first_name,
                    UserPhone = m.mobile_phone
                };
            });

        }
        #endregion
        #region 픽업지송주문정보
        // 픽업지 해당 전화번호 송장 정보 
        private DortevexOrderAddrResponse _pickUpAddrSearchResult;
        /// <summary>
        /// Choosing a past order address copies all its contact, road, lot and coordinate fields
        /// into the pickup side. Lot parts come from the stored record, so no conversion call is
        /// made. Setting null clears these fields and zeroes the coordinates. _pickupKeyword is
        /// rebuilt so the keyword picker matches the chosen address.
        /// </summary>
        private DortevexOrderAddrResponse PickUpAddrSearchResult
        {
            get
            {
                return _pickUpAddrSearchResult;
            }
            set
            {
                _pickUpAddrSearchResult = value;
                _onSiteOrderModel.PickupPhone = value?.mobile_phone;
                _onSiteOrderModel.PickupName = value?.first_name;
                _onSiteOrderModel.PickupAddr = value?.address;
                _onSiteOrderModel.PickupAddr2 = value?.address2;
                _onSiteOrderModel.PickupLotAddr1 = value?.lot_address_1;
                _onSiteOrderModel.PickupLotAddr2 = value?.lot_address_2;
                _onSiteOrderModel.PickupLotAddr3 = value?.lot_address_3;
                _onSiteOrderModel.PickupLat = value?.lat ?? 0;
                _onSiteOrderModel.PickupLng = value?.lng ?? 0;
                _pickupKeyword = new KakaoKeywordResult
                {
                    Address = value?.address,
                    Lat = value?.lat ?? 0,
                    Lng = value?.lng ?? 0
                };
            }
        }
        private async Task<IEnumerable<DortevexOrderAddrResponse>> OrderAddrSearch(string mobilePhone)
        {
            // Empty input returns no suggestions, and so no blank phone entry either.
            if (string.IsNullOrEmpty(mobilePhone))
                return Array.Empty<DortevexOrderAddrResponse>();

            var f1 = await _dortevexOrderManager.GetOrderAddrs(mobilePhone, 50);
            // On failure the list is empty, again without the blank entry.
            if (!f1.Succeeded) return Array.Empty<DortevexOrderAddrResponse>();

            var searchLst = f1.Data;

            // A blank entry carrying only the typed phone, so a phone with no stored address can
            // still be picked; selecting it sets name and addresses to null and coordinates to 0.
            var addNewPhone = new DortevexOrderAddrResponse()
            {
                mobile_phone = mobilePhone,
                address = null, address2 = null,
                first_name = null,
                lat = 0,
                lng = 0
            };

            // Prepend puts the blank entry first, ahead of the stored addresses for that phone.
            return searchLst.Prepend(addNewPhone);
        }

        #endregion

        #region 배송지송주문정보
        // 배송지 해당 전화번호 송장 정보 
        private DortevexOrderAddrResponse _deliveryAddrSearchResult;
        /// <summary>
        /// Same as PickUpAddrSearchResult but for the delivery side, rebuilding _deliveryKeyword so
        /// the delivery keyword picker shows the chosen address.
        /// </summary>
        private DortevexOrderAddrResponse DeliveryAddrSearchResult
        {
            get
            {
                return _deliveryAddrSearchResult;
            }
            set
            {
                _deliveryAddrSearchResult = value;
                _onSiteOrderModel.DeliveryPhone = value?.mobile_phone;
                _onSiteOrderModel.DeliveryName = value?.first_name;
                _onSiteOrderModel.DeliveryAddr = value?.address;
                _onSiteOrderModel.DeliveryAddr2 = value?.address2;
                _onSiteOrderModel.DeliveryLotAddr1 = value?.lot_address_1;
                _onSiteOrderModel.DeliveryLotAddr2 = value?.lot_address_2;
                _onSiteOrderModel.DeliveryLotAddr3 = value?.lot_address_3;
                _onSiteOrderModel.DeliveryLat = value?.lat ?? 0;
                _onSiteOrderModel.DeliveryLng = value?.lng ?? 0;
                _deliveryKeyword = new KakaoKeywordResult
                {
                    Address = value?.address,
                    Lat = value?.lat ?? 0,
                    Lng = value?.lng ?? 0
                };
            }
        }
        #endregion
    }
}
