/*
 * Shows one rider cash settlement, chosen by the Idx route value, and lets staff settle it or open
 * the orders behind it. OnInitializedAsync loads the detail and its history through
 * GetSettlemntRiderCashDetail before marking the page loaded. UpdateSettlement prefills a
 * DortevexRiderSettlementRequest from the loaded detail, opens RiderCashSettlementModal and
 * reloads both when the dialog is not canceled. OrderDetail fetches an order by sub-order id and
 * shows it in StopOverOrderDetailModal. Failures reach the user only as error snackbars.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using admin_web.Application.Requests.Urbandelivery;
using admin_web.Application.Responses.UrbanDelivery;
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
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Users;
using admin_web.Client.Infrastructure.Managers.UrbanDelivery.Policies;
using admin_web.Client.Pages.DortevexOrders;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;

namespace admin_web.Client.Pages.DortevexSettlement
{
    [Authorize]
    [Authorize(Policy = "Permissions.Products.View")]
    [Route("/dortevex_settlement/rider_cash_detail/{Idx}")]
    public partial class RIderCashDetail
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
        /// The route has no int constraint, so any text reaches this setter: int.Parse turns "42"
        /// into 42 and throws FormatException on "abc" and OverflowException past the int range.
        /// The getter returns the parsed number, so "007" reads back as "7".
        /// </summary>
        [Parameter]
        public string Idx
        {
            get => _idx.ToString();
            set => _idx = int.Parse(value);
        }
        /// <summary>
        /// Settlement number sent with every load of the detail.
        /// </summary>
        private int _idx { get; set; }
        /// <summary>
        /// Both start as empty objects so the page can bind to them before the first load, and they
        /// keep their last values when a reload fails.
        /// </summary>
        private DortevexSettlementRiderCashDetailResponse _detail = new DortevexSettlementRiderCashDetailResponse();
        private List<DortevexSettlementRiderCashHistoryResponse> _history = new List<DortevexSettlementRiderCashHistoryResponse>();
        private bool _loaded;

        /// <summary>
        /// _loaded turns true only after the load returns; an exception from the load propagates
        /// and leaves _loaded false.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await GetSettlemntRiderCashDetail();
            _loaded = true;
        }

        /// <summary>
        /// On success _detail and _history are replaced together, so both come from the same
        /// answer; on failure each server message is shown as an error snackbar and nothing is
        /// replaced.
        /// </summary>
        private async Task GetSettlemntRiderCashDetail()
        {

            var rsp = await _dortevexSettlementManager.GetRiderCashSettlementDetail(_idx);
            if (rsp.Succeeded)
            {
                _detail = rsp.Data;
                _history = rsp.Data.settlementHistories.ToList();
            }
            else
            {
                foreach (var message in rsp.Messages)
                {
                    _snackBar.Add(message, Severity.Error);
                }
            }
        }

        private BoolConverter<string> YesNoToBoolConverter = new BoolConverter<string>
        {
            GetFunc = value => value.GetValueOrDefault() ? "Y" : "N",
            SetFunc = text => text == "Y",
        };
        /// <summary>
        /// The request carries the settlement's idx, the account holder, bank and account number
        /// from the detail (null when BankInfo is missing) and profit as the amount. It reaches the
        /// modal under the plain key "SettlementRequest", which must match the modal's parameter
        /// name exactly, because no nameof check guards it.
        /// </summary>
        private async Task UpdateSettlement()
        {
            try
            {
                DortevexRiderSettlementRequest model = new DortevexRiderSettlementRequest();
                model.Idx = _detail.idx;
                model.Name = _detail.BankInfo?.account_holder_name;
                model.BankName = _detail.BankInfo?.bank_name;
                model.AccountNo = _detail.BankInfo?.account_number;
                model.Amount = _detail.profit;
                var parameters = new DialogParameters();
                parameters.Add("SettlementRequest", model);
                // BackdropClick = false stops a stray click outside the dialog from dismissing it
                // mid-entry.
                var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true, BackdropClick = false };

                var dialog = _dialogService.Show<RiderCashSettlementModal>("정산하기", parameters, options);
                var result = await dialog.Result;
                // Only a confirmed dialog reloads detail and history from the server; cancel or
                // the X button leaves the page as it is.
                if (!result.Canceled)
                {
                    await GetSettlemntRiderCashDetail();
                }

            }
            catch (Exception ex)
            {
                _snackBar.Add($"에러발생 : {ex.Message}", Severity.Error);
            }


        }
        /// <summary>
        /// async void, so callers cannot await it; the try keeps any exception, including one
        /// raised while the dialog is open, inside the method.
        /// </summary>
        private async void OrderDetail(string subOrderId)
        {
            try
            {
                var rsp = await _dortevexOrderManager.GetOrderBySubOrderIdAsync(subOrderId);
                if (rsp.Succeeded)
                {
                    // 새로운 다이얼로그 띄우기
                    var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Large, FullWidth = true, BackdropClick = false };
                    var parameters = new DialogParameters();
                    // The plain key "Order" must match the modal's parameter name; a mismatch
                    // shows up only at run time.
                    parameters.Add("Order", rsp.Data);
                    var dialog = _dialogService.Show<StopOverOrderDetailModal>($"Order Details", parameters, options);
                    // The result is awaited only to hold the method until the dialog closes; its
                    // value is not used.
                    var result = await dialog.Result;
                }
                else
                {
                    foreach (var message in rsp.Messages)
                    {
                        _snackBar.Add(message, Severity.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                _snackBar.Add($"에러발생 : {ex.Message}", Severity.Error);
            }

        }
    }
}
