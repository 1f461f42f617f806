/*
 * Shows orders in a server-paged MudTable and attaches dialog-driven actions to each row. The
 * table pulls every page through ServerReload, which reads the shared _searchString and
 * _viewDeleted fields. Handlers that change those fields store the new value first and then call
 * Refresh, which makes the table run ServerReload again. The action handlers (edit address,
 * delete, on-site and stop-over order creation, post-paid settlement) each open a MudBlazor dialog
 * and reload only when the dialog is not canceled. The order detail view and printing never
 * reload, and errors from every action end up as snackbar messages.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using admin_web.Application.Requests.Urbandelivery;
using admin_web.Application.Responses.UrbanDelivery;
using admin_web.Client.Infrastructure.Extensions;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Maps;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Printing;
using admin_web.Client.Infrastructure.Managers.UrbanDelivery.Policies;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Settlement;
using admin_web.Application.Extensions;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Orders;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Partners;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Users;
using Microsoft.JSInterop;
using admin_web.Client.Infrastructure.Managers.Preferences;
using admin_web.Client.Infrastructure.Managers.Identity.Account;
using admin_web.Client.Infrastructure.Managers.Identity.Users;
using GoogleMapsComponents.Maps;
using System.Linq;
using admin_web.Domain.Entities.UrbanDelivery;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.SignalR.Client;
using System.Net.Http;
using admin_web.Client.Infrastructure.Managers.Interceptors;
using admin_web.Client.Infrastructure.Managers.Identity.Authentication;
using Microsoft.AspNetCore.Components.Authorization;
using GoogleMapsComponents;
using admin_web.Client.Infrastructure.Authentication;
using System.Net;


namespace admin_web.Client.Pages.DortevexOrders
{
    [Microsoft.AspNetCore.Authorization.Authorize()]
    [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Permissions.Products.View")]
    [Route("/dortevex_orders/orders2")]
    public partial class Orders2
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
        /// Null until the first search, and kept between requests, so every page change and reload
        /// sends the same filter until OnSearch replaces it.
        /// </summary>
        private string _searchString;

        /// <summary>
        /// Refresh calls through this reference, so it must be assigned before any handler that
        /// calls Refresh runs.
        /// </summary>
        private MudTable<DortevexOrderResponse> _table;

        /// <summary>
        /// Holds the total match count from the last successful response and stays unchanged when a
        /// request fails.
        /// </summary>
        private int _totalItems;
        /// <summary>
        /// Starts false, so deleted orders are left out until the switch turns it on.
        /// </summary>
        private bool _viewDeleted;
        /// <summary>
        /// Set to true in OnInitializedAsync.
        /// </summary>
        private bool _loaded;

        /// <summary>
        /// Loads nothing itself, because rows arrive only when the table asks ServerReload.
        /// Awaiting a completed task keeps the method async without any real wait.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            _loaded = true;
            await Task.CompletedTask;
        }

        /// <summary>
        /// MudTable calls this for every page, page size change and ReloadServerData. state.Page is
        /// passed through unchanged, so the manager receives the table's zero-based page index. On
        /// failure it returns an empty page after showing every server message.
        /// </summary>
        private async Task<TableData<DortevexOrderResponse>> ServerReload(TableState state)
        {
            // For example, a table on its second page of ten rows sends Page = 1 and PageSize =
            // 10.
            var response = await _dortevexOrderManager.GetAllAsync(pageNumber: state.Page, pageSize: state.PageSize, searchString:_searchString, includeDeleted:_viewDeleted);
            if (!response.Succeeded)
            {
                // Each server message gets its own error snackbar, and an empty message list shows
                // nothing.
                foreach (var message in response.Messages) _snackBar.Add(message, Severity.Error);
                return new TableData<DortevexOrderResponse>() { Items = Array.Empty<DortevexOrderResponse>() };
            }
            var data = response.Data;
            // Count is the number of matching rows across all pages, not the size of Data. The
            // pager uses it to work out the page count.
            _totalItems = response.Count;
            return new TableData<DortevexOrderResponse>() { TotalItems = _totalItems, Items = data };
        }

        /// <summary>
        /// Bound to the switch's ValueChanged. The flag must be stored before Refresh, because
        /// ServerReload reads it when building the request.
        /// </summary>
        private async Task ViewDeletedJobChanged(bool chk)
        {
            _viewDeleted = chk;
            await Refresh();
        }

        private async Task OnSearch(string searchText)
        {
            // Stored before the reload, because ServerReload reads this field when it builds the
            // request.
            _searchString = searchText;
            await Refresh();
        }

        /// <summary>
        /// Printing does not change the order, so the table is not reloaded. A failure shows only
        /// the exception message.
        /// </summary>
        private async Task PrintInvoice(DortevexOrderResponse order)
        {
            try
            {

                await _dortevexPrintingManager.PrintOrderInvoice(order);
            }
            catch (Exception ex)
            {
                _snackBar.Add("에러발생 : " + ex.Message, Severity.Error);
            }
        }

        /// <summary>
        /// Builds the dialog model from the order's current pickup and drop-off addresses. A side
        /// whose address is null is left as the request's defaults. This relies on
        /// DortevexAddressRequest creating Pickup and Delivery itself; nothing here assigns them.
        /// </summary>
        private async Task EditAddress(DortevexOrderResponse order)
        {
            try
            {
                // 매개변수 생성 (수정 전 주소 정보)

                var model = new DortevexAddressRequest();

                // order_idx is the key that the dialog receives here, and DeleteOrder and
                // SettlementPostPaid use the same key.
                model.OrderId = order.order_idx;

                if (order.PickAddr != null)
                {
                    model.Pickup.Id = order.PickAddr.addr_idx;
                    model.Pickup.Name = order.PickAddr.first_name;
                    model.Pickup.Phone = order.PickAddr.mobile_phone;
                    model.Pickup.Address = order.PickAddr.address;
                    model.Pickup.Address2 = order.PickAddr.address2;
                    model.Pickup.LotAddress1 = order.PickAddr.lot_address_1;
                    model.Pickup.LotAddress2 = order.PickAddr.lot_address_2;
                    model.Pickup.LotAddress3 = order.PickAddr.lot_address_3;
                }

                if(order.DeliveryAddr != null)
                {
                    model.Delivery.Id = order.DeliveryAddr.addr_idx;
                    model.Delivery.Name = order.DeliveryAddr.first_name;
                    model.Delivery.Phone = order.DeliveryAddr.mobile_phone;
                    model.Delivery.Address = order.DeliveryAddr.address;
                    model.Delivery.Address2 = order.DeliveryAddr.address2;
                    model.Delivery.LotAddress1 = order.DeliveryAddr.lot_address_1;
                    model.Delivery.LotAddress2 = order.DeliveryAddr.lot_address_2;
                    model.Delivery.LotAddress3 = order.DeliveryAddr.lot_address_3;
                }
                

                var parameters = new DialogParameters();
                // The dialog receives the model under the exact parameter name "AddressModel".
                parameters.Add("AddressModel", model);
                var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true, BackdropClick = false };
                
                // Backdrop clicks are disabled, so the dialog closes only through its close button
                // or its own actions. This page sends no update itself and only reloads when the
                // result is not canceled.
                var result = await _dialogService.Show<UpdateAddressModal>("주소변경", parameters, options).Result;
                if (!result.Canceled)
                {
                    
                    await Refresh();
                }
            }
            catch (Exception ex)
            {
                _snackBar.Add("에러발생 : " + ex.Message, Severity.Error);
            }
        }
        private async Task Refresh()
        {
            // Runs ServerReload with the table's current page state, so a newly stored search text
            // or deleted flag takes effect here.
            await _table.ReloadServerData();
        }

        


        /// <summary>
        /// This is async void, so the caller cannot await it, and the try block is the only place
        /// its exceptions are handled. The order is deleted only after the confirmation dialog
        /// returns without cancel.
        /// </summary>
        private async void DeleteOrder(int orderIdx)
        {
            try
            {
                var parameters = new DialogParameters();
                // Parameter names come from nameof on DeleteOrderModal's properties, so renaming
                // those properties keeps these keys in step.
                parameters.Add(nameof(DeleteOrderModal.ContentText), $"주문번호 {orderIdx}를 삭제하시겠습니까? 이 작업은 되돌릴 수 없습니다.");
                parameters.Add(nameof(DeleteOrderModal.ButtonText), "삭제");
                parameters.Add(nameof(DeleteOrderModal.Color), Color.Error);
                var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, BackdropClick = false };
                var result = await _dialogService.Show<DeleteOrderModal>("주문삭제", parameters, options).Result;
                if (!result.Canceled)
                {
                    var response = await _dortevexOrderManager.DeleteOrder(orderIdx);
                    // This response reports its outcome through a lowercase success flag, while
                    // the paging response uses Succeeded.
                    if (response.success)
                    {
                        _snackBar.Add("삭제가 성공하였습니다.", Severity.Success);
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


        
        
        private async void CreateOnSiteOrderNew()
        {
            try
            {

                var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true, BackdropClick = false };
                // The dialog opens with no parameters, and any creation happens inside it. This
                // page only reloads after a non-canceled close.
                DialogResult dialogResult = await _dialogService.Show<OnSiteOrderModal2>("현장접수", new DialogParameters(), options).Result;
                if (!dialogResult.Canceled)
                {
                    await Refresh();
                }
            }
            catch (Exception ex)
            {
                _snackBar.Add("에러발생 : " + ex.Message, Severity.Error);
            }
        }
        

        

        private async void CreateStopOverOrder()
        {
            try
            {
                var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true, BackdropClick = false };
                // Works the same way as CreateOnSiteOrderNew but opens the stop-over dialog. Any
                // order it creates appears after the reload.
                var result = await _dialogService.Show<StopOverOrderModal>("현장접수v2", new DialogParameters(), options).Result;
                if (!result.Canceled)
                {
                    await Refresh();
                }
            }
            catch (Exception ex)
            {
                _snackBar.Add("에러발생 : " + ex.Message, Severity.Error);
            }
        }

        private async void SettlementPostPaid(DortevexOrderResponse order)
        {
            try
            {
                var parameters = new DialogParameters();
                // The message shows order_id to the user, while the settlement call below is keyed
                // by order_idx.
                parameters.Add(nameof(DeleteOrderModal.ContentText), "주문번호 " + order.order_id + "의 후불결제를 완납처리 하시겠습니까? 이 작업은 되돌릴 수 없습니다.");
                parameters.Add(nameof(DeleteOrderModal.ButtonText), "수납처리");
                parameters.Add(nameof(DeleteOrderModal.Color), Color.Info);
                // DeleteOrderModal serves here as a general confirmation dialog with Info color.
                // The call runs only after the user confirms.
                var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, BackdropClick = false };
                var result = await _dialogService.Show<DeleteOrderModal>("후불주문 완납처리", parameters, options).Result;
                if (!result.Canceled)
                {
                    var response = await _dortevexOrderManager.SettlementPostPaid(order.order_idx);
                    if (response.success)
                    {
                        _snackBar.Add("삭제가 성공하였습니다.", Severity.Success);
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



        private async void OrderDetail(DortevexOrderResponse order)
        {
            try
            {

                // The comparison is exact and case-sensitive. Any other value, including null,
                // opens the standard small dialog.
                if (order.order_type == "StopOver")
                {
                    var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Large, FullWidth = true, BackdropClick = false };
                    var parameters = new DialogParameters();
                    // Both branches pass the order under OrderDetailModal's Order parameter name,
                    // so StopOverOrderDetailModal must declare a parameter with the same name.
                    parameters.Add(nameof(OrderDetailModal.Order), order);
                    // The result is awaited only to wait for the dialog to close, and nothing
                    // reloads afterwards.
                    var result = await _dialogService.Show<StopOverOrderDetailModal>($"Order Details", parameters, options).Result;
                }
                else
                {
                    var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true, BackdropClick = false };
                    var parameters = new DialogParameters();
                    parameters.Add(nameof(OrderDetailModal.Order), order);
                    var result = await _dialogService.Show<OrderDetailModal>($"Order Details", parameters, options).Result;
                }



            }
            catch (Exception ex)
            {
                _snackBar.Add("에러발생 : " + ex.Message, Severity.Error);
            }
        }
        private async Task ExportToExcel()
        {
            try
            {
                var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Medium, BackdropClick = false };
                var dialogResult = await _dialogService.Show<ExcelDownloadModal>("Excel Download", new DialogParameters<ExcelDownloadModal>(), options).Result;
                if (!dialogResult.Canceled)
                {
                    // The cast uses as, so Data of any other type gives null. The dereference
                    // below then throws into the catch block.
                    var dateRange = dialogResult.Data as DateRange;
                    // DateRange dates sit at midnight, so adding one day to End moves the bound to
                    // the start of the following day, which takes in the whole final day. A null
                    // End stays null, and Start is passed unchanged.
                    var response = await _dortevexOrderManager.ExportToExcelAsync(dateRange.Start, dateRange.End?.AddDays(1));
                    // Passes the workbook bytes to a global JavaScript function named Download.
                    // The file name is the lowercase page name plus the local client time down to
                    // the second.
                    await _jsRuntime.InvokeVoidAsync("Download", new
                    {
                        ByteArray = response,
                        FileName = $"{"Orders2".ToLower()}_{DateTime.Now:yyyyMMdd_HHmmss}.xlsx",
                        MimeType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"
                    });
                    _snackBar.Add("Excel 생성 완료", Severity.Success);
                }
            }
            catch (Exception)
            {
                // Every failure in the export, whether in the cast, the request or the JavaScript
                // call, shows this same message, and the exception detail is dropped.
                _snackBar.Add("Excel 데이터를 불러오는데 실패하였습니다.", Severity.Error);
            }
        }
        
        /// <summary>
        /// GetFunc compares against true, so false and null both display "N". SetFunc returns true
        /// only for the exact text "Y", so "y", "N" and null all become false.
        /// </summary>
        private BoolConverter<string> YesNoToBoolConverter =
            new BoolConverter<string>
            {
                GetFunc = value => value == true ? "Y" : "N",
                SetFunc = text => text == "Y"
            };
    }
}
