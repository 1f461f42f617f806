/*
 * Backs a dialog that builds one on-site order request and sends it through the order manager.
 * Customer search sets the request's UserIdx. Phone-based address-history search fills the pickup
 * or delivery contact, address, lot-address and coordinate fields. Map keyword picks fill the road
 * address and coordinates, then look up the lot-address parts. GetFare prices the two addresses
 * into Price, and SubmitAsync sends the request and closes the dialog on success. Every handler
 * writes into the same _onSiteOrderModel, so whichever selection the user makes last for a side
 * decides that side's values.
 */
using Blazored.FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using admin_web.Client.Infrastructure.Authentication;
using admin_web.Client.Infrastructure.Extensions;
using System.Net.Http;
using admin_web.Client.Infrastructure.Managers.Preferences;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Maps;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Orders;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Partners;
using admin_web.Client.Infrastructure.Managers.UrbanDelivery.Policies;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Printing;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Settlement;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Users;

namespace admin_web.Client.Pages.DortevexOrders
{
    [Authorize]
    public partial class OnSiteOrderModal2 : ComponentBase
    {
        [Inject] private IKakaoMapManager _kakaoMapManager { get; set; }
        [Inject] private IDortevexPrintingManager _dortevexPrintingManager { get; set; }
        [Inject] private IDortevexPolicyManager _dortevexPolicyManager { get; set; }
        [Inject] private IDortevexSettlementManager _dortevexSettlementManager { get; set; }
        [Inject] private IDortevexOrderManager _dortevexOrderManager { get; set; }
        [Inject] private IDortevexPartnerManager _dortevexPartnerManager { get; set; }
        [Inject] private IDortevexUserManager _dortevexUserManager { get; set; }



        [Inject] private IJSRuntime _jsRuntime { get; set; }
        [Inject] private Blazored.LocalStorage.ILocalStorageService _localStorage { get; set; }
        [Inject] private admin_web.Client.Infrastructure.Managers.Identity.Users.IUserManager _userManager { get; set; }
        [Inject] private ClientPreferenceManager _clientPreferenceManager { get; set; }
        [Inject] private admin_web.Client.Infrastructure.Managers.Interceptors.IHttpInterceptorManager _interceptor { get; set; }
        [Inject] private HttpClient _httpClient { get; set; }
        [Inject] private IDialogService _dialogService { get; set; }
        [Inject] private ISnackbar _snackBar { get; set; }
        [Inject] private IAuthorizationService _authorizationService { get; set; }
        [Inject] private admin_web.Client.Infrastructure.Authentication.BlazorHeroStateProvider _stateProvider { get; set; }
        [Inject] private NavigationManager _navigationManager { get; set; }
        [Inject] private admin_web.Client.Infrastructure.Managers.Identity.Account.IAccountManager _accountManager { get; set; }
        [Inject] private admin_web.Client.Infrastructure.Managers.Identity.Authentication.IAuthenticationManager _authenticationManager { get; set; }

        /// <summary>
        /// Stays null until something assigns it, so Validated can only be read after that.
        /// </summary>
        private FluentValidationValidator _fluentValidationValidator;

        /// <summary>
        /// Runs every rule set on each read, not just the default set, so rules placed in named
        /// rule sets also count.
        /// </summary>
        private bool Validated => _fluentValidationValidator.Validate(options => options.IncludeAllRuleSets());

        /// <summary>
        /// Supplied by the enclosing dialog; Cancel and a successful SubmitAsync both end the
        /// dialog through it.
        /// </summary>
        [CascadingParameter] private MudDialogInstance MudDialog { get; set; }

        UserInfo _userSearchResult;
        /// <summary>
        /// Created up front, so the setters and handlers below can write fields without a null
        /// check. It is the one object that GetFare prices and SubmitAsync sends.
        /// </summary>
        private Application.Requests.Urbandelivery.DortevexOnSiteOrderRequest _onSiteOrderModel { get; set; } = new();

        private Application.Responses.UrbanDelivery.DortevexOrderAddrResponse _pickUpAddrSearchResult;
        private Application.Responses.UrbanDelivery.DortevexOrderAddrResponse _deliveryAddrSearchResult;


        protected override async Task OnInitializedAsync()
        {
            try
            {

                await Task.CompletedTask;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }



        }



        private void Cancel()
        {
            MudDialog.Cancel();
        }

        /// <summary>
        /// Sends the two road-address strings, not the coordinates. On success, a null fare_total
        /// becomes a Price of 0. StateHasChanged redraws the price because this runs outside a
        /// normal render cycle. On failure Price keeps its old value.
        /// </summary>
        private async Task GetFare()
        {
            var res = await _dortevexOrderManager.GetEstimatedFareAsync(_onSiteOrderModel.PickupAddr, _onSiteOrderModel.DeliveryAddr);
            if (res.Succeeded)
            {
                _snackBar.Add("요금생성 성공", Severity.Success);
                _onSiteOrderModel.Price = res.Data.fare_total ?? 0;
                StateHasChanged();
            }
            else
            {
                _snackBar.Add("요금생성 실패", Severity.Error);
            }
        }

        /// <summary>
        /// Sends the model as it stands; no validation runs here. On success only the first message
        /// is shown, so the response is expected to carry at least one. On failure every message is
        /// shown and the dialog stays open for edits. A thrown exception also becomes a snackbar
        /// instead of ending the dialog.
        /// </summary>
        private async Task SubmitAsync()
        {
            try
            {
                var response = await _dortevexOrderManager.CreateOnSiteJobAsync(_onSiteOrderModel);
            
                if (response.Succeeded)
                {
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
            catch (Exception e)
            {
                _snackBar.Add(e.Message, Severity.Error);
            }
        }

        /// <summary>
        /// Last keyword result for the pickup side. PickUpAddrSearchResult also replaces it, so it
        /// follows whichever selection came last.
        /// </summary>
        KakaoKeywordResult _pickupKeyword { get; set; }
        /// <summary>
        /// Road address and coordinates are stored before the lot lookup is awaited. If the lookup
        /// throws, those stay set while the three lot parts are cleared, leaving an address without
        /// lot parts. A null result throws at the first line and only produces a snackbar.
        /// </summary>
        private async Task PickupChanged(KakaoKeywordResult result)
        {
            try
            {
                _pickupKeyword = result;
                _onSiteOrderModel.PickupAddr = result.Address;
                _onSiteOrderModel.PickupLat = result.Lat;
                _onSiteOrderModel.PickupLng = result.Lng;
                var lot_addr = await _kakaoMapManager.RoadAddrToLotAddr(result.Address);
                _onSiteOrderModel.PickupLotAddr1 = lot_addr.AddrDepth1;
                _onSiteOrderModel.PickupLotAddr2 = lot_addr.AddrDepth2;
                _onSiteOrderModel.PickupLotAddr3 = lot_addr.AddrDepth3;
            }
            catch (Exception ex)
            {
                _snackBar.Add(ex.Message, Severity.Error);
                _onSiteOrderModel.PickupLotAddr1 = null;
                _onSiteOrderModel.PickupLotAddr2 = null;
                _onSiteOrderModel.PickupLotAddr3 = null;
            }

        }

        /// <summary>
        /// Delivery-side counterpart of _pickupKeyword, also replaced by DeliveryAddrSearchResult.
        /// </summary>
        KakaoKeywordResult _deliveryKeyword { get; set; }
        /// <summary>
        /// Same steps as PickupChanged, applied to the delivery fields. A failed lot lookup clears
        /// only the delivery lot parts.
        /// </summary>
        private async Task DeliveryChanged(KakaoKeywordResult result)
        {
            try
            {
                _deliveryKeyword = result;
                _onSiteOrderModel.DeliveryAddr = result.Address;
                _onSiteOrderModel.DeliveryLat = result.Lat;
                _onSiteOrderModel.DeliveryLng = result.Lng;
                var lot_addr = await _kakaoMapManager.RoadAddrToLotAddr(result.Address);
                _onSiteOrderModel.DeliveryLotAddr1 = lot_addr.AddrDepth1;
                _onSiteOrderModel.DeliveryLotAddr2 = lot_addr.AddrDepth2;
                _onSiteOrderModel.DeliveryLotAddr3 = lot_addr.AddrDepth3;
            }
            catch (Exception ex)
            {
                _snackBar.Add(ex.Message, Severity.Error);
                _onSiteOrderModel.DeliveryLotAddr1 = null;
                _onSiteOrderModel.DeliveryLotAddr2 = null;
                _onSiteOrderModel.DeliveryLotAddr3 = null;
            }



        }

        UserInfo UserSearchResult
        {
            get
            {
                return _userSearchResult;
            }
            set
            {
                // The model's UserIdx follows the selected customer. A null value clears it.
                _userSearchResult = value;
                // Clearing stores 0, so the request never keeps the index of a customer who is no
                // longer selected. Picking a user with index 37 sets UserIdx to 37.
                _onSiteOrderModel.UserIdx = value?.UserIdx ?? 0;

            }
        }

        /// <summary>
        /// Holds the three values the customer search shows per hit. UserName comes from the
        /// response's first_name.
        /// </summary>
        class UserInfo
        {
            public int UserIdx { get; set; }
            public string UserName { get; set; }
            public string UserPhone { get; set; }


        }
        /// <summary>
        /// Null or empty text returns an empty list without calling the server. The text is sent
        /// with 20 as the second argument. A failed call also gives an empty list, so the search
        /// shows no hits rather than an error.
        /// </summary>
        async Task<IEnumerable<UserInfo>> UserSearch(string value)
        {
            if (string.IsNullOrEmpty(value)) return new UserInfo[] { };

            var response = await _dortevexUserManager.GetSearchUserAsync(value, 20);

            if (response.Succeeded)
            {
                // Select is lazy, so the mapping runs when the caller enumerates the result, not
                // here.
                return response.Data.Select(m => new UserInfo()
                {
                    UserIdx = m.user_idx,
                    UserName = m.first_name,
                    UserPhone = m.mobile_phone
                });
            }
            else return new UserInfo[] { };



        }


        /// <summary>
        /// Copies the chosen history entry into every pickup field. It uses the entry's stored lot
        /// parts instead of calling the lot lookup that PickupChanged uses. Null sets the strings
        /// to null and the coordinates to 0. _pickupKeyword is rebuilt from the same address and
        /// coordinates, so both selections agree.
        /// </summary>
        Application.Responses.UrbanDelivery.DortevexOrderAddrResponse PickUpAddrSearchResult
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
                _onSiteOrderModel.PickupLat = value?.lat??0;
                _onSiteOrderModel.PickupLng = value?.lng??0;
                _pickupKeyword = new ()
                {
                    Address = value?.address,
                    Lat = value?.lat??0,
                    Lng = value?.lng??0
                };

            }

        }
        /// <summary>
        /// Mirror of PickUpAddrSearchResult for the delivery fields and _deliveryKeyword. Null
        /// likewise clears the strings and zeroes the coordinates.
        /// </summary>
        Application.Responses.UrbanDelivery.DortevexOrderAddrResponse DeliveryAddrSearchResult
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
                _deliveryKeyword = new()
                {
                    Address = value?.address,
                    Lat = value?.lat??0,
                    Lng = value?.lng??0
                };
            }

        }

        /// <summary>
        /// Null or empty input returns no options without a server call. The typed number is sent
        /// with 50 as the second argument. Failure returns an empty list.
        /// </summary>
        async Task<IEnumerable<Application.Responses.UrbanDelivery.DortevexOrderAddrResponse>> OrderAddrSearch(string mobilePhone)
        {
            if (string.IsNullOrEmpty(mobilePhone)) return new Application.Responses.UrbanDelivery.DortevexOrderAddrResponse[] { };

            var response = await _dortevexOrderManager.GetOrderAddrs(mobilePhone, 50);

            if (response.Succeeded)
            {

                // On success, a blank entry holding only the typed number is placed first.
                // Choosing it keeps that phone but clears name and address, sets the coordinates
                // to 0 and leaves the lot-address fields unset. This lets a number with no past
                // orders still be chosen. Prepend is lazy and does not change response.Data.
                var added = response.Data
                    .Prepend(new()
                    {
                        mobile_phone = mobilePhone,
                        address = null,
                        address2 = null,
                        first_name = null,
                        lat = 0,
                        lng = 0
                    });
                return added;
            }
            else return new Application.Responses.UrbanDelivery.DortevexOrderAddrResponse[] { };

        }
    }

}
