/*
 * Lists simple delivery jobs that still need sorting and lets staff sort or delete them.
 * ServerReload fetches every unassigned match in one unpaged call, drops StopOver rows and cuts
 * the page on the client. The shared fields _viewDeleted and _searchString must be set before
 * Refresh asks the table to reload. SortingJob builds a sort request from the order and, when the
 * phone is known, from the stored recipient, then hands it to SortSimpleJobModal. DeleteOrder
 * confirms through DeleteOrderModal before calling the order manager, and both reload the table
 * only when their dialog is not canceled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using admin_web.Application.Requests.Urbandelivery;
using admin_web.Application.Responses.UrbanDelivery;
using admin_web.Client.Infrastructure.Extensions;
using admin_web.Client.Infrastructure.Managers.Preferences;
using admin_web.Client.Infrastructure.Managers.UrbanDelivery.Policies;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Maps;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Orders;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Partners;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Printing;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Settlement;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Users;
using admin_web.Shared.Wrapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using MudBlazor;
using Blazored.LocalStorage;
using admin_web.Client.Infrastructure.Managers.Identity.Authentication;
using admin_web.Client.Infrastructure.Managers.Identity.Account;
using admin_web.Client.Infrastructure.Managers.Identity.Users;
using admin_web.Client.Infrastructure.Authentication;
using Microsoft.AspNetCore.Components.Authorization;
using admin_web.Client.Infrastructure.Managers.Interceptors;
using System.Net.Http;

namespace admin_web.Client.Pages.DortevexOrders
{
    [Authorize]
    [Authorize(Policy = "Permissions.Products.View")]
    [Route("/dortevex_orders/unsorted_orders2")]
    public partial class UnsortedOrders2
    {
        #region Properties
        [Inject] private IKakaoMapManager _kakaoMapManager { get; set; }

        #region For LORDATIX
        [Inject] private IDortevexPrintingManager _dortevexPrintingManager { get; set; }
        [Inject] private IDortevexPolicyManager _dortevexPolicyManager { get; set; }
        [Inject] private IDortevexSettlementManager _dortevexSettlementManager { get; set; }
        [Inject] private IDortevexOrderManager _dortevexOrderManager { get; set; }
        [Inject] private IDortevexPartnerManager _dortevexPartnerManager { get; set; }
        [Inject] private IDortevexUserManager _dortevexUserManager { get; set; }
        #endregion

        #region For Identity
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
        #endregion

        private string _searchString = "";
        /// <summary>
        /// Refers to the rendered table once the markup has set it; Refresh reloads through it, and
        /// a call made before that throws NullReferenceException.
        /// </summary>
        private MudTable<DortevexOrderResponse> _table;
        /// <summary>
        /// The count after StopOver rows are removed, handed to the pager as TotalItems; a failed
        /// load leaves the previous value in place.
        /// </summary>
        private int _totalItems;

        private bool _viewDeleted = false;

        /// <summary>
        /// Set at once, because rows are not fetched during initialisation but when the table asks
        /// ServerReload for them.
        /// </summary>
        private bool _loaded;
        #endregion

        #region Methods

        /// <summary>
        /// Maps a nullable bool to "Y" or "N" (null gives "N"), and maps back only exactly "Y" to
        /// true, so "y", "" and null all become false.
        /// </summary>
        private MudBlazor.BoolConverter<string> YesNoToBoolConverter = new MudBlazor.BoolConverter<string>
        {
            GetFunc = value => value.GetValueOrDefault() ? "Y" : "N",
            SetFunc = text => text == "Y"
        };

        protected override async Task OnInitializedAsync()
        {
            _loaded = true;
            await Task.CompletedTask;
        }

        private async Task<TableData<DortevexOrderResponse>> ServerReload(TableState state)
        {
            // NoPaging: true asks for every match in one answer; state.Page and state.PageSize are
            // still passed, but the page is cut on the client below. The checkbox flag and search
            // text are read here, so they must be stored before any reload.
            IResult<List<DortevexOrderResponse>> response = await _dortevexOrderManager.GetAllAsync(UnassignedOnly: true, NoPaging: true, includeDeleted: _viewDeleted, state.Page, state.PageSize, null, null, _searchString);
            // On failure each server message becomes an error snackbar and the table shows an
            // empty page with TotalItems 0.
            if (!response.Succeeded)
            {
                foreach (var message in response.Messages)
                {
                    _snackBar.Add(message, Severity.Error);
                }
                return new TableData<DortevexOrderResponse>() { Items = Array.Empty<DortevexOrderResponse>() };
            }

            // 2023-11-09 : 웹에서 우선큐 배정시, 본사배송은 스탑오버 데이터 표시 제거
            var queryableData = response.Data.Where(m => m.order_type != "StopOver").ToList();

            // The server sends every match unpaged, so StopOver rows are dropped before the page is
            // cut, and TotalItems counts only the rows that remain.
            _totalItems = queryableData.Count;
            // Example: 25 rows arrive, 3 of them StopOver, so TotalItems is 22; state.Page is
            // zero-based, so page 1 of size 10 is Skip(10).Take(10), rows 11 to 20, and page 2
            // holds the last 2.
            return new TableData<DortevexOrderResponse>() { TotalItems = _totalItems, Items = queryableData.Skip(state.Page * state.PageSize).Take(state.PageSize) };
        }

        /// <summary>
        /// The flag must be stored before Refresh, since ServerReload reads it during the reload;
        /// the table keeps its current page index.
        /// </summary>
        private async Task ViewDeletedJobChanged(bool chk)
        {
            _viewDeleted = chk;
            await Refresh();
        }

        private async Task OnSearch(string searchText)
        {
            _searchString = searchText;
            await Refresh();
        }

        /// <summary>
        /// Only prepares the request for SortSimpleJobModal; apart from the recipient lookup this
        /// method sends nothing to the server, and it reloads the table only after the dialog is
        /// confirmed.
        /// </summary>
        private async Task SortingJob(DortevexOrderResponse order)
        {
            try
            {
                // 2023-11-29 배송요청타입이 간편접수의 경우, 이름과 연락처 추출해서 SimpleJobSortRequest shop값 추가해서 호출
                DortevexSimpleJobSortRequest reqModel = new DortevexSimpleJobSortRequest();
                reqModel.OrderId = order.order_idx;

                // With no delivery address only OrderId is filled, so the dialog opens with name,
                // phone, goods, memo and address empty.
                if (order.DeliveryAddr != null)
                {
                    reqModel.Name = order.DeliveryAddr.first_name;
                    reqModel.Phone = order.DeliveryAddr.mobile_phone;
                    reqModel.GoodsType = order.Packing.ptype;
                    reqModel.GoodsText = order.Packing.text;
                    reqModel.GoodsValue = order.Packing.value;
                    reqModel.DeliveryMessage = order.Detail.memo;

                    // The delivery phone keys the recipient lookup; a found recipient's addresses,
                    // company, job and memo replace the order's own delivery address.
                    var recipientResult = await _dortevexOrderManager.GetRecipientAsync(mobile_phone: order.DeliveryAddr.mobile_phone);
                    if (recipientResult.Succeeded)
                    {
                        reqModel.Address = recipientResult.Data.Address1;
                        reqModel.Address2 = recipientResult.Data.Address2;
                        reqModel.LotAddress1 = recipientResult.Data.LotAddress1;
                        reqModel.LotAddress2 = recipientResult.Data.LotAddress2;
                        reqModel.LotAddress3 = recipientResult.Data.LotAddress3;
                        // 2024-10-25 배송처리 추가정보 보완
                        reqModel.Company = recipientResult.Data.Company;
                        reqModel.Job = recipientResult.Data.Job;
                        reqModel.Memo = recipientResult.Data.Memo;
                    }
                    else
                    {
                        // When no recipient comes back, the order's own delivery address fills the
                        // fields and Company, Job and Memo stay unset.
                        reqModel.Address = order.DeliveryAddr.address;
                        reqModel.Address2 = order.DeliveryAddr.address2;
                        reqModel.LotAddress1 = order.DeliveryAddr.lot_address_1;
                        reqModel.LotAddress2 = order.DeliveryAddr.lot_address_2;
                        reqModel.LotAddress3 = order.DeliveryAddr.lot_address_3;
                    }
                }

                var parameters = new DialogParameters();
                // Parameter names come from nameof on the modal's members, so renaming one there
                // breaks this line at compile time instead of at run time.
                parameters.Add(nameof(SortSimpleJobModal.SimpleJobSortModel), reqModel);
                parameters.Add(nameof(SortSimpleJobModal.PickupAddress), order.PickAddr.address);
                var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true, BackdropClick = false };

                var dialog = await _dialogService.Show<SortSimpleJobModal>("간편작업분류", parameters, options).Result;

                // Closing through the X button counts as canceled, so only a dialog closed with a
                // result reloads the table.
                if (dialog.Canceled == false)
                {
                    await Refresh();
                }
            }
            catch (Exception ex)
            {
                // Any exception from the lookup, the request building or the dialog ends as one
                // error snackbar instead of leaving the page.
                _snackBar.Add("에러발생 : " + ex.Message, Severity.Error);
            }
        }

        /// <summary>
        /// 테이블 다시로드한다
        /// </summary>
        /// <returns></returns>
        private async Task Refresh()
        {
            // Precondition: _table must already point at the rendered table. ReloadServerData
            // makes the table call ServerReload again with its current page state.
            await _table.ReloadServerData();
        }

        /// <summary>
        /// async void, so callers cannot await it or see its errors; the try around the whole body
        /// catches everything, including failures of the delete call.
        /// </summary>
        private async void DeleteOrder(int orderIdx)
        {
            try
            {
                var parameters = new DialogParameters();
                parameters.Add(nameof(DeleteOrderModal.ContentText), $"주문번호 {orderIdx}를 삭제하시겠습니까? 이 작업은 되돌릴 수 없습니다.");
                parameters.Add(nameof(DeleteOrderModal.ButtonText), "삭제");
                parameters.Add(nameof(DeleteOrderModal.Color), Color.Error);

                var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, BackdropClick = false };

                // The confirmation dialog comes first; cancel or the X button ends the method with
                // no request sent.
                var dialog = await _dialogService.Show<DeleteOrderModal>("주문삭제", parameters, options).Result;

                if (dialog.Canceled == false)
                {
                    var response = await _dortevexOrderManager.DeleteOrder(orderIdx);
                    // The back end's success flag, not an exception, decides between the two
                    // snackbars; a failed delete leaves the table without a reload.
                    if (response.success)
                    {
                        _snackBar.Add("삭제가 성공하였습니다.", Severity.Success);

                        // 테이블 리로드
                        await Refresh();
                    }
                    else
                    {
                        _snackBar.Add("삭제가 실패하였습니다.", Severity.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                _snackBar.Add("삭제가 실패하였습니다. 원인 : " + ex.Message, Severity.Error);
            }
        }

        #endregion
    }
}
