/*
 * Shows every user in a searchable table, and selecting a row loads that user's point settlement
 * history into a second table below it. The whole UI is built by hand in BuildRenderTree rather
 * than from markup. OnInitializedAsync fills the user list first, and until it finishes only a
 * title and a spinner are drawn. Shared state connects the pieces: _searchString drives both the
 * Search filter and the cell highlighting, while selectedUser and _userPointList are replaced
 * together by GetUserPointAsync. A per-row menu opens a charge dialog, and the history is reloaded
 * only when that dialog closes without being canceled.
 */
using admin_web.Application.Requests.Urbandelivery;
using admin_web.Application.Responses.UrbanDelivery;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Maps;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Printing;
using admin_web.Client.Infrastructure.Managers.UrbanDelivery.Policies;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Settlement;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Orders;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Partners;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Users;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Blazored.LocalStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using MudBlazor;


using admin_web.Client.Shared.Components;
using admin_web.Client.Shared.Constants.Storage;
using admin_web.Client.Infrastructure.Managers.Identity.Users;
using admin_web.Client.Infrastructure.Managers.Preferences;
using admin_web.Client.Infrastructure.Managers.Interceptors;
using admin_web.Shared.Constants.Permission;
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using admin_web.Client.Infrastructure.Authentication;
using admin_web.Shared.Wrapper;
using admin_web.Client.Infrastructure.Managers.Identity.Account;
using admin_web.Client.Infrastructure.Managers.Identity.Authentication;
using admin_web.Shared.Constants;

namespace admin_web.Client.Pages.DortevexSettlement
{
    /// <summary>
    /// The two Authorize attributes both apply, so the page needs a signed-in user who also
    /// satisfies the named permission policy.
    /// </summary>
    [Authorize]
    [Authorize(Policy = Permissions.Products.View)]
    [Route("/dortevex_settlement/user_point")]
    public class UserPoint : ComponentBase
    {
        [Inject] private Infrastructure.Managers.Urbandelivery.Maps.IKakaoMapManager _kakaoMapManager { get; set; }
        [Inject] private Infrastructure.Managers.Urbandelivery.Printing.IDortevexPrintingManager _dortevexPrintingManager { get; set; }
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
        /// Backs the upper table. A successful load replaces it, and a failed load leaves the
        /// previous contents in place.
        /// </summary>
        private List<DortevexUserResponse> _userList = new();
        /// <summary>
        /// History rows for the selected user, replaced whenever a user row is selected or a charge
        /// completes.
        /// </summary>
        private List<DortevexSettlementUserPointResponse> _userPointList = new();
        /// <summary>
        /// The history row currently selected in the lower table, kept in step through SelectedItem
        /// and SelectedItemChanged.
        /// </summary>
        private DortevexSettlementUserPointResponse _userPoint = new();
        /// <summary>
        /// Starts as an empty instance so the history heading can read first_name before any row
        /// has been clicked.
        /// </summary>
        private DortevexUserResponse selectedUser = new();
        /// <summary>
        /// Read by Search and by AddHighlightedCell. A blank or whitespace value makes every user
        /// match.
        /// </summary>
        private string _searchString = "";
        private bool _viewDeleted = false;
        /// <summary>
        /// Stays false until the first user load has been awaited, and BuildRenderTree stops after
        /// the spinner while it is false.
        /// </summary>
        private bool _loaded;
        private int _selectedRowNumber = -1;
        /// <summary>
        /// Lets a checkbox show a "Y"/"N" string. On the way in, only exactly "Y" counts as
        /// checked, so "y", "N" or null show unchecked. On the way out, a null bool becomes "N".
        /// </summary>
        private BoolConverter<string> YesNoToBoolConverter = new()
        {
            GetFunc = value => value.GetValueOrDefault() ? "Y" : "N",
            SetFunc = text => text == "Y"
        };

        /// <summary>
        /// Assigned by the component reference capture on the user table during rendering.
        /// </summary>
        private MudTable<DortevexUserResponse> mudTable;
        /// <summary>
        /// _loaded is set only after the await, so the first render shows the spinner and the
        /// render after completion shows the tables.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await GetUsersAsync();
            _loaded = true;
        }
        #region 회원정보관련
        /// <summary>
        /// Also wired to the Reload button. It replaces the list but leaves the current selection
        /// and history table untouched. Each failure message becomes its own error snackbar.
        /// </summary>
        private async Task GetUsersAsync()
        {
            var response = await _dortevexUserManager.GetAllAsync();
            if (response.Succeeded)
            {
                _userList = response.Data.ToList();
            }
            else
            {
                foreach (var message in response.Messages)
                {
                    _snackBar.Add(message, Severity.Error);
                }
            }
        }

        /// <summary>
        /// The constraint lets the method group be instantiated as
        /// GetUserPointAsync&lt;DortevexUserResponse&gt; for the table's SelectedItemChanged
        /// callback, and lets ChargeUserPoint call it directly with a user.
        /// </summary>
        private async Task GetUserPointAsync<T>(T _selectedRow) where T : DortevexUserResponse
        {
            try
            {
                // The selection is recorded before the request, so the heading switches to this
                // user even if the fetch fails and the old history stays listed.
                selectedUser = _selectedRow;
                // The manager takes the user key as a string, so the numeric user_idx is
                // converted.
                var response = await _dortevexSettlementManager.GetUserPoint(_selectedRow.user_idx.ToString());
                if (response.Succeeded)
                {
                    _userPointList = response.Data.ToList();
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
                // Exceptions are shown as snackbars here instead of escaping into the table's
                // selection event.
                _snackBar.Add(ex.Message, Severity.Error);
            }
        }

        /// <summary>
        /// Filter for the user table. After the blank-search case, each arm tests one field for a
        /// case-insensitive substring, and the first hit returns true. A null field yields false
        /// through ?? false and the next field is tried. For example, searching "abc" matches a
        /// user whose memo is "ABCD" even when every other field is null.
        /// </summary>
        private bool Search(DortevexUserResponse user) => _searchString switch
        {
            _ when string.IsNullOrWhiteSpace(_searchString) => true,
            _ when user.user_id?.Contains(_searchString, StringComparison.OrdinalIgnoreCase) ?? false => true,
            _ when user.first_name?.Contains(_searchString, StringComparison.OrdinalIgnoreCase) ?? false => true,
            _ when user.mobile_phone?.Contains(_searchString, StringComparison.OrdinalIgnoreCase) ?? false => true,
            _ when user.address?.Contains(_searchString, StringComparison.OrdinalIgnoreCase) ?? false => true,
            _ when user.address2?.Contains(_searchString, StringComparison.OrdinalIgnoreCase) ?? false => true,
            _ when user.memo?.Contains(_searchString, StringComparison.OrdinalIgnoreCase) ?? false => true,
            _ => false
        };

        //포인트 금액 정산
        private async Task ChargeUserPoint(DortevexUserResponse user)
        {
            try
            {
                // The request is prefilled with only the user key and passed as a dialog
                // parameter. The name and email are passed separately for display.
                var request = new DortevexChargerUserPointRequest();
                request.UserIdx = user.user_idx;

                var parameters = new DialogParameters();
                // DialogParameters keys bind to the dialog component's parameters by name, so
                // these strings have to match the property names on ChargeUserPointModal.
                parameters.Add("ChargeUserPointRequest", request);
                parameters.Add("Name", user.first_name);
                parameters.Add("Mail", user.email_address);
                // BackdropClick = false keeps a stray click outside the dialog from closing it. It
                // closes only through its own actions or the close button.
                var lstOptions = new DialogOptions()
                {
                    CloseButton = true,
                    MaxWidth = MaxWidth.Small,
                    FullWidth = true,
                    BackdropClick = false
                };

                var dialog = _dialogService.Show<ChargeUserPointModal>("포인트충전", parameters, lstOptions);
                // Waits until the dialog closes. A non-canceled result reloads the history and
                // also makes this user the selected one.
                var result = await dialog.Result;
                if (!result.Canceled)
                {
                    await GetUserPointAsync(user);
                }
            }
            catch (Exception ex)
            {
                // Errors raised while building or awaiting the dialog are reported with a prefix
                // rather than thrown to the menu click handler.
                _snackBar.Add("에러발생 : " + ex.Message, Severity.Error);
            }
        }

        #endregion

        #region 화면구성
        /// <summary>
        /// The heading is always emitted first. The fixed sequence numbers let the renderer diff
        /// successive renders, and each call site keeps its own constant number.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<HeroTitle>(0);
            builder.AddAttribute(1, "Title", "사용자 포인트 정산");
            builder.AddAttribute(2, "Description", "사용자 포인트의 정산(충전) 및 조회를 할 수 있습니다.");
            builder.CloseComponent();

            if (!_loaded)
            {
                // The early return means neither table exists in the tree until the initial user
                // load has completed.
                builder.OpenComponent<MudProgressCircular>(3);
                builder.AddAttribute(4, "Color", Color.Primary);
                builder.AddAttribute(5, "Indeterminate", true);
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<MudText>(6);
            builder.AddAttribute(7, "Typo", Typo.h6);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(text => text.AddContent(9, "사용자 조회")));
            builder.CloseComponent();

            // Clicking a row raises SelectedItemChanged, which runs GetUserPointAsync for that row
            // and fills the history table below.
            builder.OpenComponent<MudTable<DortevexUserResponse>>(10);
            builder.AddAttribute(11, "Hover", true);
            builder.AddAttribute(12, "Items", _userList);
            builder.AddAttribute(13, "Breakpoint", Breakpoint.Sm);
            builder.AddAttribute(14, "Dense", true);
            builder.AddAttribute(15, "Bordered", false);
            builder.AddAttribute(16, "Striped", false);
            // The filter is evaluated per item on each render, so every change to _searchString
            // immediately narrows the rows.
            builder.AddAttribute(17, "Filter", new Func<DortevexUserResponse, bool>(Search));
            builder.AddAttribute(18, "SelectedItemChanged", EventCallback.Factory.Create<DortevexUserResponse>(this, GetUserPointAsync<DortevexUserResponse>));
            builder.AddAttribute(19, "ToolBarContent", (RenderFragment)BuildUserToolBar);
            builder.AddAttribute(20, "HeaderContent", (RenderFragment)BuildUserHeader);
            // Wraps BuildUserRow as a RenderFragment<T>. The outer lambda receives the row's user,
            // and the inner one receives the row builder.
            builder.AddAttribute(21, "RowTemplate", (RenderFragment<DortevexUserResponse>)(user => row => BuildUserRow(row, user)));
            builder.AddAttribute(22, "PagerContent", (RenderFragment)BuildPager);
            builder.AddComponentReferenceCapture(23, value => mudTable = (MudTable<DortevexUserResponse>)value);
            builder.CloseComponent();

            builder.OpenComponent<MudText>(24);
            builder.AddAttribute(25, "Class", "mt-5");
            builder.AddAttribute(26, "Typo", Typo.h6);
            // With a selection the heading shows the name and email in parentheses, otherwise a
            // placeholder. The two branches use different sequence numbers because they add
            // different attribute content.
            if (selectedUser.first_name != "")
            {
                builder.AddAttribute(27, "ChildContent", (RenderFragment)(text =>
                {
                    // Inside a nested fragment the builder has its own sequence space, so
                    // numbering restarts at 0.
                    text.AddContent(0, "정산이력(");
                    text.AddContent(1, selectedUser.first_name);
                    text.AddContent(2, ", ");
                    text.AddContent(3, selectedUser.email_address);
                    text.AddContent(4, ")");
                }));
            }
            else
            {
                builder.AddAttribute(28, "ChildContent", (RenderFragment)(text => text.AddContent(0, "정산이력(미선택)")));
            }
            builder.CloseComponent();

            builder.OpenComponent<MudTable<DortevexSettlementUserPointResponse>>(29);
            builder.AddAttribute(30, "Hover", true);
            // Fixed page size of 25 rows for the history table. The user table keeps the
            // component's default page size.
            builder.AddAttribute(31, "RowsPerPage", 25);
            builder.AddAttribute(32, "Items", _userPointList);
            builder.AddAttribute(33, "Dense", true);
            builder.AddAttribute(34, "Bordered", false);
            builder.AddAttribute(35, "Striped", true);
            builder.AddAttribute(36, "SelectedItem", _userPoint);
            // Only records the clicked history row. Nothing else reacts to it.
            builder.AddAttribute(37, "SelectedItemChanged", EventCallback.Factory.Create<DortevexSettlementUserPointResponse>(this, (DortevexSettlementUserPointResponse value) => { _userPoint = value; }));
            builder.AddAttribute(38, "HeaderContent", (RenderFragment)BuildPointHeader);
            builder.AddAttribute(39, "RowTemplate", (RenderFragment<DortevexSettlementUserPointResponse>)(point => row => BuildPointRow(row, point)));
            // Both tables reuse the same pager fragment.
            builder.AddAttribute(40, "PagerContent", (RenderFragment)BuildPager);
            builder.CloseComponent();
        }

        /// <summary>
        /// Toolbar of the user table: a Reload button on the left, a spacer, then the search box
        /// pushed to the right.
        /// </summary>
        private void BuildUserToolBar(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "justify-center mud-text-align-center");
            builder.OpenComponent<MudButton>(2);
            builder.AddAttribute(3, "DropShadow", false);
            builder.AddAttribute(4, "Variant", Variant.Filled);
            // The button awaits GetUsersAsync directly, so a reload fetches the list again without
            // clearing the selected user.
            builder.AddAttribute(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GetUsersAsync));
            builder.AddAttribute(6, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>");
            builder.AddAttribute(7, "IconColor", Color.Surface);
            builder.AddAttribute(8, "Color", Color.Secondary);
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(button => button.AddContent(10, "Reload")));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenComponent<MudSpacer>(11);
            builder.CloseComponent();

            builder.OpenComponent<MudTextField<string>>(12);
            // Immediate makes the field report each keystroke instead of waiting for blur, which
            // gives live filtering.
            builder.AddAttribute(13, "Immediate", true);
            builder.AddAttribute(14, "FullWidth", false);
            builder.AddAttribute(15, "Placeholder", "검색");
            builder.AddAttribute(16, "Adornment", Adornment.End);
            builder.AddAttribute(17, "AdornmentIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>");
            builder.AddAttribute(18, "IconSize", Size.Medium);
            builder.AddAttribute(19, "Class", "mt-0 mb-3");
            builder.AddAttribute(20, "Value", _searchString);
            // Writing _searchString through an EventCallback re-renders the component, which
            // reapplies Search and refreshes the highlights.
            builder.AddAttribute(21, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { _searchString = value; }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Six sortable columns in the same order as the cells from BuildUserRow, followed by a
        /// plain right-aligned Actions column.
        /// </summary>
        private void BuildUserHeader(RenderTreeBuilder builder)
        {
            AddSortHeader<DortevexUserResponse>(builder, 0, x => x.first_name, "이름");
            AddSortHeader<DortevexUserResponse>(builder, 1, x => x.user_id, "계정");
            AddSortHeader<DortevexUserResponse>(builder, 2, x => x.mobile_phone, "전화번호");
            // isdel is a "Y"/"N" string, so this column sorts alphabetically on those letters.
            AddSortHeader<DortevexUserResponse>(builder, 3, x => x.isdel, "탈퇴");
            AddSortHeader<DortevexUserResponse>(builder, 4, x => x.regdt, "등록일");
            AddSortHeader<DortevexUserResponse>(builder, 5, x => x.memo, "메모");

            builder.OpenComponent<MudTh>(6);
            builder.AddAttribute(7, "Style", "text-align:right");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(th => th.AddContent(9, "Actions")));
            builder.CloseComponent();
        }

        /// <summary>
        /// The cell order here must stay aligned with BuildUserHeader, or the labels and sort
        /// headers will sit over the wrong data.
        /// </summary>
        private void BuildUserRow(RenderTreeBuilder builder, DortevexUserResponse user)
        {
            AddHighlightedCell(builder, 0, "이름", user.first_name, true);
            AddHighlightedCell(builder, 1, "계정", user.user_id, true);
            AddHighlightedCell(builder, 2, "전화번호", user.mobile_phone, true);

            builder.OpenComponent<MudTd>(3);
            builder.AddAttribute(4, "DataLabel", "탈퇴");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(td =>
            {
                // The checkbox is read-only, so it only displays isdel through the converter. The
                // ValueChanged handler writes any change back into the row object.
                td.OpenComponent<MudCheckBox<string>>(6);
                td.AddAttribute(7, "Converter", YesNoToBoolConverter);
                td.AddAttribute(8, "ReadOnly", true);
                td.AddAttribute(9, "Value", user.isdel);
                td.AddAttribute(10, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { user.isdel = value; }));
                td.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(11);
            builder.AddAttribute(12, "DataLabel", "등록일");
            // Formatted as a two-digit year, month and day separated by slashes, without time.
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(td => td.AddContent(14, user.regdt.ToString("yy/MM/dd"))));
            builder.CloseComponent();

            AddHighlightedCell(builder, 15, "메모", user.memo, true);

            builder.OpenComponent<MudTd>(16);
            builder.AddAttribute(17, "DataLabel", "Actions");
            builder.AddAttribute(18, "Style", "text-align:right");
            builder.AddAttribute(19, "ChildContent", (RenderFragment)(td =>
            {
                // The charge menu is rendered only when isdel is exactly "N". Any other value
                // leaves the Actions cell empty.
                if (user.isdel == "N")
                {
                    td.OpenComponent<MudMenu>(20);
                    td.AddAttribute(21, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 8c1.1 0 2-.9 2-2s-.9-2-2-2-2 .9-2 2 .9 2 2 2zm0 2c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0 6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2z\"/>");
                    td.AddAttribute(22, "Dense", true);
                    td.AddAttribute(23, "AnchorOrigin", Origin.TopRight);
                    td.AddAttribute(24, "TransformOrigin", Origin.TopRight);
                    td.AddAttribute(25, "ChildContent", (RenderFragment)(menu =>
                    {
                        menu.OpenComponent<MudMenuItem>(26);
                        // The lambda captures this row's user, so the dialog and the later history
                        // reload apply to the row whose menu was opened.
                        menu.AddAttribute(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChargeUserPoint(user)));
                        menu.AddAttribute(29, "ChildContent", (RenderFragment)(item => item.AddContent(30, "포인트충전")));
                        menu.CloseComponent();
                    }));
                    td.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Seven sortable columns, matching the order of the cells in BuildPointRow.
        /// </summary>
        private void BuildPointHeader(RenderTreeBuilder builder)
        {
            AddSortHeader<DortevexSettlementUserPointResponse>(builder, 0, x => x.create_date, "발생일시");
            AddSortHeader<DortevexSettlementUserPointResponse>(builder, 1, x => x.settlement_type, "종류");
            AddSortHeader<DortevexSettlementUserPointResponse>(builder, 2, x => x.order_idx, "주문번호");
            AddSortHeader<DortevexSettlementUserPointResponse>(builder, 3, x => x.transaction_idx, "거래번호");
            AddSortHeader<DortevexSettlementUserPointResponse>(builder, 4, x => x.change_amount, "변동금액");
            AddSortHeader<DortevexSettlementUserPointResponse>(builder, 5, x => x.balance, "잔액");
            AddSortHeader<DortevexSettlementUserPointResponse>(builder, 6, x => x.memo, "메모");
        }

        /// <summary>
        /// Highlighting is off for every history cell because the search box filters only the user
        /// table.
        /// </summary>
        private void BuildPointRow(RenderTreeBuilder builder, DortevexSettlementUserPointResponse point)
        {
            // Includes the time down to seconds, with the date part in the same two-digit order as
            // the user table.
            AddHighlightedCell(builder, 0, "발생일시", point.create_date.ToString("yy/MM/dd HH:mm:ss"), false);
            AddHighlightedCell(builder, 1, "종류", point.settlement_type, false);
            // Order and transaction numbers may be absent. The ?. passes null text to the cell in
            // that case instead of throwing.
            AddHighlightedCell(builder, 2, "주문번호", point.order_idx?.ToString(), false);
            AddHighlightedCell(builder, 3, "거래번호", point.transaction_idx?.ToString(), false);
            AddHighlightedCell(builder, 4, "변동금액", point.change_amount.ToString(), false);
            AddHighlightedCell(builder, 5, "잔액", point.balance.ToString(), false);
            AddHighlightedCell(builder, 6, "메모", point.memo, false);
        }

        private void BuildPager(RenderTreeBuilder builder)
        {
            // The shared pager is rendered with no parameters of its own.
            builder.OpenComponent<TablePager>(0);
            builder.CloseComponent();
        }

        /// <summary>
        /// Each call is wrapped in a region so the fixed inner sequence numbers 0 to 5 don't clash
        /// across repeated calls. The caller's sequence only positions the region. The key selector
        /// is typed as object, so value-type keys such as dates and amounts are boxed for sorting.
        /// </summary>
        private static void AddSortHeader<T>(RenderTreeBuilder builder, int sequence, Func<T, object> sortBy, string title)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(th =>
            {
                th.OpenComponent<MudTableSortLabel<T>>(2);
                th.AddAttribute(3, "SortBy", sortBy);
                th.AddAttribute(4, "ChildContent", (RenderFragment)(label => label.AddContent(5, title)));
                th.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Uses the same region pattern as AddSortHeader so repeated calls can share inner sequence
        /// numbers. When highlightSearch is false, HighlightedText is never set and the text is
        /// shown plain. When true, the current _searchString is read each time the cell fragment
        /// renders.
        /// </summary>
        private void AddHighlightedCell(RenderTreeBuilder builder, int sequence, string dataLabel, string text, bool highlightSearch)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTd>(0);
            builder.AddAttribute(1, "DataLabel", dataLabel);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(td =>
            {
                td.OpenComponent<MudHighlighter>(3);
                td.AddAttribute(4, "Text", text);
                if (highlightSearch)
                {
                    td.AddAttribute(5, "HighlightedText", _searchString);
                }
                td.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }
        #endregion
    }
}
