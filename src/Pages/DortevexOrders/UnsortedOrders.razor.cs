/*
 * Renders an admin page that lists stop-over orders in a server-paged MudBlazor table, built
 * directly with RenderTreeBuilder. The table calls ServerReload for each page. ServerReload
 * fetches every matching order unpaged, keeps the StopOver ones and cuts the requested page on the
 * client. The search box and the deleted-orders switch store _searchString and _viewDeleted before
 * calling Refresh, so each reload reads the latest values; _searchString also drives the
 * highlighting in the text cells. Row menu actions open dialogs and reload the table when a dialog
 * closes without cancel, and caught errors are shown as snackbars.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using admin_web.Client.Infrastructure.Authentication;
using admin_web.Client.Infrastructure.Managers.Identity.Account;
using admin_web.Client.Infrastructure.Managers.Identity.Authentication;
using admin_web.Client.Infrastructure.Managers.Identity.Users;
using admin_web.Client.Infrastructure.Managers.Interceptors;
using admin_web.Client.Infrastructure.Managers.Preferences;
using admin_web.Client.Infrastructure.Managers.UrbanDelivery.Policies;
using admin_web.Client.Shared.Components;
using admin_web.Domain.Entities.UrbanDelivery;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Microsoft.AspNetCore.Authorization;
using Blazored.LocalStorage;
using admin_web.Application.Responses.UrbanDelivery;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Orders;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Partners;
using admin_web.Client.Pages.DortevexOrders;
using admin_web.Application.Requests.Urbandelivery;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Users;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Maps;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Printing;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Settlement;

namespace admin_web.Client.Pages.DortevexOrders
{
    /// <summary>
    /// Both Authorize attributes apply together, so the user must be signed in and must also
    /// satisfy the products-view permission policy.
    /// </summary>
    [Authorize]
    [Authorize(Policy = "Permissions.Products.View")]
    [Route("/dortevex_orders/unsorted_orders")] //ps : url router setting
    public class UnsortedOrders : ComponentBase
    {
        [Inject] 
        private IKakaoMapManager _kakaoMapManager { get; set; }

        /// <summary>
        /// Used by PrintInvoice to print an order's invoice.
        /// </summary>
        [Inject]
        private IDortevexPrintingManager _dortevexPrintingManager { get; set; }

        [Inject]
        private IDortevexPolicyManager _dortevexPolicyManager { get; set; }

        [Inject]
        private IDortevexSettlementManager _dortevexSettlementManager { get; set; }

        /// <summary>
        /// Used by ServerReload to load orders and by DeleteOrder to remove one.
        /// </summary>
        [Inject]
        private IDortevexOrderManager _dortevexOrderManager { get; set; }

        [Inject]
        private IDortevexPartnerManager _dortevexPartnerManager { get; set; }

        [Inject]
        private IDortevexUserManager _dortevexUserManager { get; set; }



        [Inject]
        private IJSRuntime _jsRuntime { get; set; }

        [Inject]
        private ILocalStorageService _localStorage { get; set; }

        [Inject]
        private IUserManager _userManager { get; set; }

        [Inject]
        private ClientPreferenceManager _clientPreferenceManager { get; set; }

        [Inject]
        private IHttpInterceptorManager _interceptor { get; set; }

        [Inject]
        private HttpClient _httpClient { get; set; }

        /// <summary>
        /// Opens the address, delete, sorting and detail dialogs; each caller awaits dialog.Result
        /// to learn whether the dialog was canceled.
        /// </summary>
        [Inject]
        private IDialogService _dialogService { get; set; }

        /// <summary>
        /// Shows error messages from loads and actions, and the success message after a delete.
        /// </summary>
        [Inject]
        private ISnackbar _snackBar { get; set; }

        [Inject]
        private IAuthorizationService _authorizationService { get; set; }

        [Inject]
        private BlazorHeroStateProvider _stateProvider { get; set; }

        [Inject]
        private NavigationManager _navigationManager { get; set; }

        [Inject]
        private IAccountManager _accountManager { get; set; }

        [Inject]
        private IAuthenticationManager _authenticationManager { get; set; }


        /// <summary>
        /// Sent to the server as the search filter and also used as the text MudHighlighter marks
        /// in the cells. It is null until the user first types, so the first load searches with
        /// null.
        /// </summary>
        private string _searchString;
        /// <summary>
        /// Set by the reference capture in BuildRenderTree. Refresh calls it, so Refresh can only
        /// work after the table has rendered once.
        /// </summary>
        private MudTable<DortevexOrderResponse> _table;

        /// <summary>
        /// Number of stop-over orders from the last successful load; a failed load returns early
        /// and leaves the previous value.
        /// </summary>
        private int _totalItems;
        /// <summary>
        /// Set through ViewDeletedJobChanged and passed to the server as includeDeleted. It starts
        /// false, so deleted orders are hidden at first.
        /// </summary>
        private bool _viewDeleted;
        private BoolConverter<string> YesNoToBoolConverter;
   
        public UnsortedOrders()
        {
            // Only the exact string "Y" reads as true, so "y", "N", null and any other text read
            // as false. Writing back, a null bool counts as false and gives "N".
            YesNoToBoolConverter = new BoolConverter<string>()
            {
                SetFunc = text => text == "Y",
                GetFunc = value => (value ?? false) ? "Y" : "N"
            };
        }

        //ps : DataTable

        private bool loaded;
        /// <summary>
        /// Only sets loaded, which BuildRenderTree checks before drawing the controls and table. No
        /// data is fetched here, because the table pulls its own rows through ServerReload.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            loaded = true;
            
            await Task.CompletedTask;
        }

        /// <summary>
        /// MudTable calls this for every page change and reload. NoPaging asks the server for all
        /// matches, so pageNumber and pageSize are sent but the page is actually cut below, after
        /// filtering.
        /// </summary>
        private  async Task<TableData<DortevexOrderResponse>> ServerReload(TableState state)
        {
            var response = await _dortevexOrderManager.GetAllAsync(
                NoPaging: true,
                isNoCritic: true,
                includeDeleted: _viewDeleted, 
                pageNumber: state.Page,
                pageSize: state.PageSize,
                searchString: _searchString);
              


            if (!response.Succeeded)
            {
                // Each server message becomes its own snackbar; if Messages is empty, the table is
                // left empty with no message.
                foreach (var message in response.Messages)
                {
                    _snackBar.Add(message, Severity.Error);
                }
                // The table gets an empty page for this load. The error messages are the only
                // feedback the user sees.
                return new TableData<DortevexOrderResponse>() { Items = Array.Empty<DortevexOrderResponse>() };
            }
         
            IEnumerable<DortevexOrderResponse> entityList = response.Data;

            // Only stop-over orders are kept. The server sends every match unpaged, so they are
            // filtered on the client before the page is cut from them.
            entityList = entityList.Where(m => m.order_type == "StopOver").ToList();
            
            // TotalItems counts the stop-over orders alone, so the pager matches the rows shown.
            // For example, a query matching 40 orders with 10 stop-overs shows 1 page of 10.
            _totalItems = entityList.Count();



            // state.Page is zero-based. Example: with 25 stop-over orders, page 2 of size 10 skips
            // 20 and takes the remaining 5, while TotalItems stays 25.
            return new TableData<DortevexOrderResponse>() { TotalItems = _totalItems, Items = entityList.Skip(state.Page * state.PageSize).Take(state.PageSize) };
        }

        /// <summary>
        /// Stores the switch state before reloading, so ServerReload sends the new includeDeleted
        /// value.
        /// </summary>
        private async Task ViewDeletedJobChanged(bool chk)
        {
            _viewDeleted = chk;
            await Refresh();
        }

        /// <summary>
        /// Runs after the search box's debounce. The text is stored first, so both the reload and
        /// the cell highlighting use it.
        /// </summary>
        private async Task OnSearch(string searchText)
        {
            _searchString = searchText;
            await Refresh();
        }

        /// <summary>
        /// Passes the whole order to the printing manager; any exception becomes an error snackbar
        /// instead of reaching the page.
        /// </summary>
        async Task PrintInvoice(DortevexOrderResponse order)
        {
            try
            {
                await _dortevexPrintingManager.PrintOrderInvoice(order);
            }
            catch (Exception e)
            {
                _snackBar.Add("에러발생 : " + e.Message, Severity.Error);
            }
        }

        /// <summary>
        /// Copies the order's pickup and delivery addresses into a DortevexAddressRequest, opens
        /// UpdateAddressModal with it, and reloads the table unless the dialog was canceled.
        /// </summary>
        async Task EditAddress(DortevexOrderResponse order)
        {
            try
            {
                DortevexAddressRequest addressModel = new DortevexAddressRequest();

                addressModel.OrderId = order.order_idx;

                // The pickup side is copied field by field only when the order has a pickup
                // address; otherwise Pickup stays as the new request left it. The delivery block
                // below works the same way.
                if (order.PickAddr != null)
                {
                    addressModel.Pickup.Id = order.PickAddr.addr_idx;
                    addressModel.Pickup.Name = order.PickAddr.first_name;
                    addressModel.Pickup.Phone = order.PickAddr.mobile_phone;
                    addressModel.Pickup.Address = order.PickAddr.address;
                    addressModel.Pickup.Address2 = order.PickAddr.address2;
                    addressModel.Pickup.LotAddress1 = order.PickAddr.lot_address_1;
                    addressModel.Pickup.LotAddress2 = order.PickAddr.lot_address_2;
                    addressModel.Pickup.LotAddress3 = order.PickAddr.lot_address_3;
                }
                

                if(order.DeliveryAddr != null)
                {
                    addressModel.Delivery.Id = order.DeliveryAddr.addr_idx;
                    addressModel.Delivery.Name = order.DeliveryAddr.first_name;
                    addressModel.Delivery.Phone = order.DeliveryAddr.mobile_phone;
                    addressModel.Delivery.Address = order.DeliveryAddr.address;
                    addressModel.Delivery.Address2 = order.DeliveryAddr.address2;
                    addressModel.Delivery.LotAddress1 = order.DeliveryAddr.lot_address_1;
                    addressModel.Delivery.LotAddress2 = order.DeliveryAddr.lot_address_2;
                    addressModel.Delivery.LotAddress3 = order.DeliveryAddr.lot_address_3;
                }
               



                var parameters = new DialogParameters();
                // The key comes from nameof, so renaming the modal's AddressModel property keeps
                // this parameter in step.
                parameters.Add(nameof(UpdateAddressModal.AddressModel), addressModel);

                // BackdropClick false stops a click outside from closing the dialog, so it closes
                // only through its own buttons or the close button.
                var options = new DialogOptions
                {
                    CloseButton = true,
                    MaxWidth = MaxWidth.Small,
                    FullWidth = true,
                    BackdropClick = false
                };

                var dialog = _dialogService.Show<UpdateAddressModal>("주소변경", parameters, options);

                // Waits until the dialog closes; a canceled result skips the reload.
                var data = await dialog.Result;

                if (!data.Canceled)
                {
                    await Refresh();
                }
            }
            catch (Exception e)
            {
                _snackBar.Add("에러발생 : " + e.Message, Severity.Error);
            }
        }

        /// <summary>
        /// Makes the table call ServerReload again with its current page state. _table must already
        /// hold the table captured on a render.
        /// </summary>
        private async Task Refresh()
        {
            await _table.ReloadServerData();
        }

        /// <summary>
        /// Asks for confirmation in DeleteOrderModal, then deletes through the order manager,
        /// reloading only when the server reports success. Exceptions from the dialog or the call
        /// end in the failure snackbar.
        /// </summary>
        async void DeleteOrder(int orderIdx)
        {
            try
            {
                var parameters = new DialogParameters();
                // The prompt names order_idx, the value sent to DeleteOrder, not the order_id
                // shown in the first column.
                parameters.Add(nameof(DeleteOrderModal.ContentText), $"주문번호 {orderIdx}를 삭제하시겠습니까? 이 작업은 되돌릴 수 없습니다.");
                parameters.Add(nameof(DeleteOrderModal.ButtonText), "삭제");
                parameters.Add(nameof(DeleteOrderModal.Color), Color.Error);

                var options = new DialogOptions
                {
                    CloseButton = true,
                    MaxWidth = MaxWidth.Small,
                    BackdropClick = false
                };

                var dialog = _dialogService.Show<DeleteOrderModal>("주문삭제", parameters, options);

                var data = await dialog.Result;

                if (!data.Canceled)
                {
                    var response = await _dortevexOrderManager.DeleteOrder(orderIdx);
                    // When success is false, the failure snackbar shows and the table is not
                    // reloaded.
                    if (response.success)
                    {
                        _snackBar.Add("삭제가 성공하였습니다.", Severity.Success);
                        await Refresh();
                    }
                    else _snackBar.Add("삭제가 실패하였습니다.", Severity.Error);
                }
            }
            catch (Exception e)
            {
                _snackBar.Add("삭제가 실패하였습니다. 원인 : " + e.Message, Severity.Error);
            }
        }

        /// <summary>
        /// Opens SortOrderModal with only the order's order_idx and reloads the table when the
        /// dialog closes without cancel.
        /// </summary>
        async Task SortingJob(DortevexOrderResponse order)
        {
            try
            {

                var parameters = new DialogParameters();
                parameters.Add(nameof(SortOrderModal.OrderIdx), order.order_idx);

                var options = new DialogOptions
                {
                    CloseButton = true,
                    MaxWidth = MaxWidth.Small,
                    FullWidth = true,
                    BackdropClick = false
                };

                var dialog = _dialogService.Show<SortOrderModal>("배송지분류", parameters, options);

                var data = await dialog.Result;

                if (!data.Canceled)
                {
                    await Refresh();
                }
            }
            catch (Exception e)
            {
                _snackBar.Add("에러발생 : " + e.Message, Severity.Error);
            }
        }

        /// <summary>
        /// Chooses the detail dialog by order_type: StopOver orders get StopOverOrderDetailModal at
        /// large width, and others get OrderDetailModal at small width. Each result is awaited but
        /// not used, and the table is not reloaded.
        /// </summary>
        async void OrderDetail(DortevexOrderResponse order)
        {
            try
            {
                
                if(order.order_type == "StopOver")
                {
                    var options = new DialogOptions
                    {
                        CloseButton = true,
                        MaxWidth = MaxWidth.Large,
                        FullWidth = true,
                        BackdropClick = false
                    };
                    var parameters = new DialogParameters();
                    parameters.Add(nameof(StopOverOrderDetailModal.Order), order);
                    var dialog2 = _dialogService.Show<StopOverOrderDetailModal>("Order Details", parameters, options);
                    var data2 = await dialog2.Result;
                    // Returning here keeps the general detail dialog from opening after the
                    // stop-over one closes.
                    return;
                }

                var options1 = new DialogOptions
                {
                    CloseButton = true,
                    MaxWidth = MaxWidth.Small,
                    FullWidth = true,
                    BackdropClick = false
                };
                var parameters1 = new DialogParameters();
                parameters1.Add(nameof(OrderDetailModal.Order), order);
                var dialog1 = _dialogService.Show<OrderDetailModal>("Order Details", parameters1, options1);
                var data1 = await dialog1.Result;


            }
            catch (Exception e)
            {
                _snackBar.Add("에러발생 : " + e.Message, Severity.Error);
            }
        }

        /// <summary>
        /// Eleven titles, one per data column in BuildRow and in the same order. With the empty
        /// toggle header before them and the Actions header after, they make the 13 columns that
        /// BuildDetailRow's colspan covers.
        /// </summary>
        private static readonly string[] HeaderTitles =
        {
            "주문번호", "접수일시", "상태", "타입", "삭제", "주문자", "주문자번호", "픽업지", "배송지(동)", "배송원", "후불"
        };

        /// <summary>
        /// Sequence numbers are fixed per call site, which Blazor needs to diff one render against
        /// the next.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Lets the table container scroll when the 13 columns are wider than the page.
            builder.AddMarkupContent(0, "<style>\r\n    .mud-table-container {\r\n        overflow: auto;\r\n    }\r\n</style>\r\n\r\n");

            builder.OpenComponent<HeroTitle>(1);
            builder.AddAttribute(2, "Title", "분류필요주문");
            builder.AddAttribute(3, "Description", "분류가 필요한 작업들을 보여 주고, 이를 처리할 수 있습니다");
            builder.CloseComponent();

            // Until loaded is true, only the title and a spinner render. The return skips the
            // table, so _table is not captured yet.
            if (!loaded)
            {
                builder.OpenComponent<MudProgressCircular>(4);
                builder.AddAttribute(5, "Color", Color.Primary);
                builder.AddAttribute(6, "Indeterminate", true);
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<MudButton>(7);
            builder.AddAttribute(8, "Size", Size.Small);
            builder.AddAttribute(9, "Variant", Variant.Filled);
            // Refresh returns a Task, so the callback awaits the reload before re-rendering.
            builder.AddAttribute(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Refresh));
            builder.AddAttribute(11, "StartIcon", Icons.Material.Filled.Refresh);
            builder.AddAttribute(12, "Color", Color.Secondary);
            builder.AddAttribute(13, "ChildContent", TextContent("REFRESH"));
            builder.CloseComponent();

            builder.OpenComponent<MudSwitch<bool>>(14);
            builder.AddAttribute(15, "Class", "ml-5");
            builder.AddAttribute(16, "ValueChanged", EventCallback.Factory.Create<bool>(this, ViewDeletedJobChanged));
            builder.AddAttribute(17, "Color", Color.Primary);
            builder.AddAttribute(18, "ChildContent", MarkupContent("삭제작업보기"));
            builder.CloseComponent();

            builder.OpenComponent<MudSpacer>(19);
            builder.CloseComponent();

            builder.OpenComponent<MudTextField<string>>(20);
            builder.AddAttribute(21, "ValueChanged", EventCallback.Factory.Create<string>(this, OnSearch));
            // OnSearch runs only after typing pauses for 700 ms, so single keystrokes do not each
            // start a reload.
            builder.AddAttribute(22, "DebounceInterval", 700d);
            builder.AddAttribute(23, "FullWidth", false);
            builder.AddAttribute(24, "Placeholder", "검색");
            builder.AddAttribute(25, "Adornment", Adornment.End);
            builder.AddAttribute(26, "AdornmentIcon", Icons.Material.Filled.Search);
            builder.AddAttribute(27, "IconSize", Size.Medium);
            builder.AddAttribute(28, "Class", "mt-0 mb-3");
            builder.CloseComponent();

            builder.OpenComponent<MudTable<DortevexOrderResponse>>(29);
            builder.AddAttribute(30, "SortLabel", "Sort by");
            builder.AddAttribute(31, "Hover", true);
            builder.AddAttribute(32, "Elevation", 25);
            builder.AddAttribute(33, "Dense", true);
            builder.AddAttribute(34, "Bordered", false);
            builder.AddAttribute(35, "Striped", true);
            builder.AddAttribute(36, "ServerData", new Func<TableState, CancellationToken, Task<TableData<DortevexOrderResponse>>>((state, token) => ServerReload(state)));
            builder.AddAttribute(37, "HeaderContent", (RenderFragment)BuildHeader);
            // Both fragments receive each row's order; ChildRowContent draws nothing unless that
            // order's ShowDetails is set.
            builder.AddAttribute(38, "RowTemplate", (RenderFragment<DortevexOrderResponse>)(order => row => BuildRow(row, order)));
            builder.AddAttribute(39, "ChildRowContent", (RenderFragment<DortevexOrderResponse>)(order => row => BuildDetailRow(row, order)));
            builder.AddAttribute(40, "NoRecordsContent", (RenderFragment)(content => AddText(content, null, TextContent("No matching records found"))));
            builder.AddAttribute(41, "LoadingContent", (RenderFragment)(content => AddText(content, null, TextContent("Loading..."))));
            builder.AddAttribute(42, "PagerContent", (RenderFragment)(pager =>
            {
                pager.OpenComponent<MudTablePager>(0);
                pager.CloseComponent();
            }));
            // Stores the rendered table instance in _table so Refresh can call ReloadServerData on
            // it.
            builder.AddComponentReferenceCapture(43, table => _table = (MudTable<DortevexOrderResponse>)table);
            builder.CloseComponent();
        }

        /// <summary>
        /// Header cells in the same order as BuildRow: an empty cell over the detail toggle, one
        /// cell per HeaderTitles entry, then a right-aligned Actions cell.
        /// </summary>
        private static void BuildHeader(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTh>(0);
            builder.CloseComponent();

            foreach (var title in HeaderTitles)
            {
                builder.OpenComponent<MudTh>(1);
                builder.AddAttribute(2, "ChildContent", MarkupContent(title));
                builder.CloseComponent();
            }

            builder.OpenComponent<MudTh>(3);
            builder.AddAttribute(4, "Style", "text-align:right");
            builder.AddAttribute(5, "ChildContent", TextContent("Actions"));
            builder.CloseComponent();
        }

        /// <summary>
        /// The first cell's button flips ShowDetails on the order object. The callback targets this
        /// page, so the page re-renders and BuildDetailRow shows or hides the detail row.
        /// </summary>
        private void BuildRow(RenderTreeBuilder builder, DortevexOrderResponse order)
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudButton>(0);
                cell.AddAttribute(1, "Variant", Variant.Outlined);
                cell.AddAttribute(2, "Size", Size.Small);
                cell.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { order.ShowDetails = !order.ShowDetails; }));
                cell.AddAttribute(4, "ChildContent", (RenderFragment)(button => button.AddContent(0, order.ShowDetails ? "접기" : "상세")));
                cell.CloseComponent();
            }));
            builder.CloseComponent();

            AddHighlightedCell(builder, "주문번호", order.order_id);
            // Two-digit year and 24-hour time, formatted on the client.
            AddHighlightedCell(builder, "접수일시", order.regdt.ToString("yy/MM/dd HH:mm"));
            AddHighlightedCell(builder, "상태", order.OrderStatusText);
            AddHighlightedCell(builder, "타입", order.order_type);

            // The deleted chip appears only when isdel is exactly "Y"; any other value leaves the
            // cell empty.
            AddCell(builder, "삭제", cell =>
            {
                if (order.isdel == "Y")
                {
                    AddChip(cell, Color.Error, "삭제");
                }
            });

            AddHighlightedCell(builder, "주문자", order.User.first_name);
            AddHighlightedCell(builder, "주문자번호", order.User.mobile_phone);
            AddHighlightedCell(builder, "픽업지", order.PickAddr.first_name);
            // Shows the third lot-address part, or an empty string when the order has no delivery
            // address.
            AddHighlightedCell(builder, "배송지(동)", order.DeliveryAddr?.lot_address_3 ?? "");

            // Other order types show their single partner. Stop-over orders list the partners of
            // their sub-orders joined by commas and skip sub-orders without one. For example,
            // sub-orders assigned to A, none and B give "A,B", and no SubOrders gives an empty
            // cell.
            AddCell(builder, "배송원", cell =>
            {
                if (order.order_type != "StopOver")
                {
                    AddHighlighter(cell, order.Partner?.first_name);
                    return;
                }

                var partnerNames = order.SubOrders?
                    .Select(m => m?.PartnerEntity?.first_name)
                    .Where(m => m != null);
                AddHighlighter(cell, string.Join(",", partnerNames ?? Enumerable.Empty<string>()));
            });

            // Post-paid and unsettled orders show a warning chip, and post-paid and settled orders
            // show a success chip. Orders that are not post-paid show nothing.
            AddCell(builder, "후불", cell =>
            {
                if (order.isPostPaid && !order.isSettlement)
                {
                    AddChip(cell, Color.Warning, "후불");
                }
                if (order.isPostPaid && order.isSettlement)
                {
                    AddChip(cell, Color.Success, "완납");
                }
            });

            // SortingJob returns a Task, so it binds to the awaiting AddMenuItem overload.
            // DeleteOrder and OrderDetail return void, so they bind to the Action overload.
            AddCell(builder, "Actions", cell =>
            {
                cell.OpenComponent<MudMenu>(0);
                cell.AddAttribute(1, "Icon", Icons.Material.Filled.MoreVert);
                cell.AddAttribute(2, "Dense", true);
                cell.AddAttribute(3, "Size", Size.Small);
                cell.AddAttribute(4, "AnchorOrigin", Origin.TopRight);
                cell.AddAttribute(5, "TransformOrigin", Origin.TopRight);
                cell.AddAttribute(6, "ChildContent", (RenderFragment)(menu =>
                {
                    AddMenuItem(menu, "분류작업", () => SortingJob(order));
                    AddMenuItem(menu, "주문삭제", () => DeleteOrder(order.order_idx));
                    AddMenuItem(menu, "주문상세", () => OrderDetail(order));
                }));
                cell.CloseComponent();
            }, "text-align:right");
        }

        /// <summary>
        /// Draws nothing while ShowDetails is off. Otherwise it draws one cell spanning all 13
        /// columns, holding a grid of detail cards.
        /// </summary>
        private void BuildDetailRow(RenderTreeBuilder builder, DortevexOrderResponse order)
        {
            if (!order.ShowDetails)
            {
                return;
            }

            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "colspan", "13");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudGrid>(0);
                cell.AddAttribute(1, "Justify", Justify.FlexStart);
                cell.AddAttribute(2, "ChildContent", (RenderFragment)(grid => BuildDetailCards(grid, order)));
                cell.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Cards appear in this order: pickup, delivery, goods, payment, a partner card for orders
        /// that are not stop-over, then one card per sub-order. For stop-over orders the payment
        /// card shows feeCorp and feeDelivery in place of rider_commision and rider_price.
        /// </summary>
        private static void BuildDetailCards(RenderTreeBuilder grid, DortevexOrderResponse order)
        {
            AddDetailCard(grid, MarkupContent("<b>출발지정보</b>"), content =>
            {
                AddText(content, null, TextContent(order.PickAddr?.first_name));
                AddText(content, Typo.body1, TextContent(order.PickAddr?.mobile_phone));
                AddText(content, Typo.body2, TextContent(order.PickAddr?.address));
                AddText(content, Typo.body2, TextContent(order.PickAddr?.address2));
                // Lot-address parts 2 and 3 appear inside parentheses. Null parts render as
                // nothing, so a missing address still prints "( )".
                AddText(content, Typo.body2, text =>
                {
                    text.AddContent(0, "(");
                    text.AddContent(1, order.PickAddr?.lot_address_2);
                    text.AddContent(2, " ");
                    text.AddContent(3, order.PickAddr?.lot_address_3);
                    text.AddContent(4, ")");
                });
            });

            AddDetailCard(grid, MarkupContent("<b>배송지정보</b>"), content =>
            {
                AddText(content, null, TextContent(order.DeliveryAddr?.first_name));
                AddText(content, Typo.body1, TextContent(order.DeliveryAddr?.mobile_phone));
                AddText(content, Typo.body2, TextContent(order.DeliveryAddr?.address));
                AddText(content, Typo.body2, TextContent(order.DeliveryAddr?.address2));
                AddText(content, Typo.body2, text =>
                {
                    text.AddContent(0, "(");
                    text.AddContent(1, order.DeliveryAddr?.lot_address_2);
                    text.AddContent(2, " ");
                    text.AddContent(3, order.DeliveryAddr?.lot_address_3);
                    text.AddContent(4, ")");
                });
            });

            AddDetailCard(grid, MarkupContent("<b>상품 정보</b>"), content =>
            {
                AddLabeledText(content, "상품", order.Packing?.text);
                AddLabeledText(content, "포장", order.Packing?.ptype);
                AddLabeledText(content, "메모", order.memo);
                AddLabeledText(content, "결제금액", order.total_price);
                if (order.order_type != "StopOver")
                {
                    AddLabeledText(content, "라이더금액", order.rider_price);
                }
            });

            AddDetailCard(grid, MarkupContent("<b>결제 정보</b>"), content =>
            {
                AddLabeledText(content, "결제금액", order.total_price);
                if (order.order_type != "StopOver")
                {
                    AddLabeledText(content, "수수료", order.rider_commision);
                    AddLabeledText(content, "배송원금액", order.rider_price);
                }
                else
                {
                    AddLabeledText(content, "수수료", order.feeCorp);
                    AddLabeledText(content, "배송원금액", order.feeDelivery);
                }
                AddLabeledText(content, "결제형식", order.payment_method);
                AddLabeledText(content, "후불결제", order.isPostPaid);
            });

            if (order.order_type != "StopOver")
            {
                AddDetailCard(grid, MarkupContent("<b>배송원 정보</b>"), content =>
                {
                    AddText(content, null, TextContent(order.Partner?.first_name));
                    AddText(content, Typo.body1, TextContent(order.Partner?.mobile_phone));
                    AddText(content, Typo.body1, TextContent(order.PickupDeliveryTime));
                });
            }

            // An order with null SubOrders gets no sub-order cards.
            foreach (var item in order.SubOrders ?? Enumerable.Empty<DortevexSubOrders>())
            {
                // The fragment captures item from the foreach. C# gives each iteration its own
                // variable, so every card shows its own sub-order.
                RenderFragment title = header =>
                {
                    header.OpenElement(0, "b");
                    header.AddContent(1, item.subOrderType);
                    header.CloseElement();
                };

                AddDetailCard(grid, title, content =>
                {
                    AddLabeledText(content, "서브주문번호", item.subOrderId);
                    AddLabeledText(content, "출발지", item.PickAddrEntity.first_name);
                    AddLabeledText(content, "도착지", item.DeliveryAddrEntity.first_name);
                    AddLabeledText(content, "상태", item.status);
                    AddText(content, Typo.body2, text =>
                    {
                        // Shows the initial fee, then the approved fee in parentheses, each
                        // followed by the currency unit.
                        text.AddMarkupContent(0, "<b>배송요금</b> ");
                        text.AddContent(1, item.feeInit);
                        text.AddMarkupContent(2, " 원 (");
                        text.AddContent(3, item.feeApproval);
                        text.AddMarkupContent(4, " 원)");
                    });
                    // The partner line is added only when the sub-order has a partner assigned.
                    if (item.PartnerEntity != null)
                    {
                        AddText(content, Typo.body2, text =>
                        {
                            text.AddMarkupContent(0, "<b>배송원</b> ");
                            text.AddContent(1, item.PartnerEntity.first_name);
                            text.AddContent(2, " (");
                            text.AddContent(3, item.PartnerEntity.mobile_phone);
                            text.AddContent(4, ")");
                        });
                    }
                    // A null time leaves the bold label with nothing after it.
                    AddLabeledText(content, "매칭시간", item.matchingTime?.ToString("yy/MM/dd HH:mm"));
                    AddLabeledText(content, "픽업시간", item.pickupTime?.ToString("yy/MM/dd HH:mm"));
                    AddLabeledText(content, "배송시간", item.deliveryTime?.ToString("yy/MM/dd HH:mm"));
                });
            }
        }

        /// <summary>
        /// AddContent writes the value as encoded text using its ToString form; null writes
        /// nothing.
        /// </summary>
        private static RenderFragment TextContent(object value) => builder => builder.AddContent(0, value);

        /// <summary>
        /// Writes the string as raw markup without encoding, so it is used only for fixed labels
        /// and titles.
        /// </summary>
        private static RenderFragment MarkupContent(string markup) => builder => builder.AddMarkupContent(0, markup);

        /// <summary>
        /// DataLabel is the label MudBlazor shows beside the cell in its narrow-screen layout.
        /// Style is added only when one is passed.
        /// </summary>
        private static void AddCell(RenderTreeBuilder builder, string label, RenderFragment content, string style = null)
        {
            builder.OpenComponent<MudTd>(0);
            builder.AddAttribute(1, "DataLabel", label);
            if (style != null)
            {
                builder.AddAttribute(2, "Style", style);
            }
            builder.AddAttribute(3, "ChildContent", content);
            builder.CloseComponent();
        }

        private void AddHighlightedCell(RenderTreeBuilder builder, string label, string text)
        {
            AddCell(builder, label, cell => AddHighlighter(cell, text));
        }

        /// <summary>
        /// Uses the current _searchString, so after each reload the marks follow the latest search.
        /// </summary>
        private void AddHighlighter(RenderTreeBuilder builder, string text)
        {
            builder.OpenComponent<MudHighlighter>(0);
            builder.AddAttribute(1, "Text", text);
            builder.AddAttribute(2, "HighlightedText", _searchString);
            builder.CloseComponent();
        }

        private static void AddChip(RenderTreeBuilder builder, Color color, string text)
        {
            builder.OpenComponent<MudChip<string>>(0);
            builder.AddAttribute(1, "Size", Size.Small);
            builder.AddAttribute(2, "Color", color);
            builder.AddAttribute(3, "ChildContent", MarkupContent(text));
            builder.CloseComponent();
        }

        /// <summary>
        /// OnClick also answers a tap on touch screens. This overload awaits the returned Task.
        /// </summary>
        private void AddMenuItem(RenderTreeBuilder builder, string text, Func<Task> action)
        {
            AddMenuItem(builder, text,
                EventCallback.Factory.Create<MouseEventArgs>(this, action));
        }

        private void AddMenuItem(RenderTreeBuilder builder, string text, Action action)
        {
            AddMenuItem(builder, text,
                EventCallback.Factory.Create<MouseEventArgs>(this, action));
        }

        /// <summary>
        /// Both overloads end here. The callback is created with this page as receiver, so the page
        /// re-renders after the click.
        /// </summary>
        private static void AddMenuItem(RenderTreeBuilder builder, string text, EventCallback<MouseEventArgs> onClick)
        {
            builder.OpenComponent<MudMenuItem>(0);
            builder.AddAttribute(1, "OnClick", onClick);
            builder.AddAttribute(3, "ChildContent", MarkupContent(text));
            builder.CloseComponent();
        }

        /// <summary>
        /// Width is full on extra-small and small screens, half on medium, and a quarter on large,
        /// so large screens fit four cards per row.
        /// </summary>
        private static void AddDetailCard(RenderTreeBuilder builder, RenderFragment title, RenderFragment content)
        {
            builder.OpenComponent<MudItem>(0);
            builder.AddAttribute(1, "xs", 12);
            builder.AddAttribute(2, "sm", 12);
            builder.AddAttribute(3, "md", 6);
            builder.AddAttribute(4, "lg", 3);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudCard>(0);
                item.AddAttribute(1, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<MudCardHeader>(0);
                    card.AddAttribute(1, "Class", "pt-2 pb-0");
                    card.AddAttribute(2, "CardHeaderContent", (RenderFragment)(header => AddText(header, null, title)));
                    card.CloseComponent();

                    card.OpenComponent<MudCardContent>(3);
                    card.AddAttribute(4, "Class", "pt-1 pb-2");
                    card.AddAttribute(5, "ChildContent", content);
                    card.CloseComponent();
                }));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Typo is set only when given, so a null typo leaves MudText's default style.
        /// </summary>
        private static void AddText(RenderTreeBuilder builder, Typo? typo, RenderFragment content)
        {
            builder.OpenComponent<MudText>(0);
            if (typo.HasValue)
            {
                builder.AddAttribute(1, "Typo", typo.Value);
            }
            builder.AddAttribute(2, "ChildContent", content);
            builder.CloseComponent();
        }

        /// <summary>
        /// Writes the label in bold, then the value as encoded text. Null shows the label alone,
        /// and a bool shows as "True" or "False".
        /// </summary>
        private static void AddLabeledText(RenderTreeBuilder builder, string label, object value)
        {
            AddText(builder, Typo.body2, text =>
            {
                text.AddMarkupContent(0, $"<b>{label}</b> ");
                text.AddContent(1, value);
            });
        }
    }

}
