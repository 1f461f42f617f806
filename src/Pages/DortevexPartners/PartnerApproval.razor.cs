/*
 * Lists partners fetched with the status "APPROVED" in a MudTable that can be searched, sorted and
 * paged. Each row offers a menu to open the partner's detail page or to delete the partner.
 * OnInitializedAsync loads the list and then sets _loaded, and BuildRenderTree shows a spinner
 * until that flag is set. The shared _searchString is written by the toolbar text field and read
 * by both the row filter and every highlighted cell, so typing narrows the rows and marks the
 * matches together. A confirmed delete calls the partner manager, then reloads the list and
 * re-renders.
 */
using admin_web.Client.Pages.DortevexOrders;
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
using admin_web.Client.Shared.Components;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace admin_web.Client.Pages.DortevexPartners
{
    /// <summary>
    /// Both attributes apply together. The user must be authenticated and must also satisfy the
    /// named permission policy before this route renders.
    /// </summary>
    [Authorize]
    [Authorize(Policy = "Permissions.Products.View")]

    [Route("/dortevex_partners/partner_approval")]
    public class PartnerApproval : ComponentBase
    {
        /// <summary>
        /// SVG path markup is passed as a raw string to MudBlazor icon attributes. The three
        /// constants are used by the reload button, the search adornment and the row menu, in that
        /// order.
        /// </summary>
        private const string RefreshIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";
        private const string SearchIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";
        private const string MoreIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 8c1.1 0 2-.9 2-2s-.9-2-2-2-2 .9-2 2 .9 2 2 2zm0 2c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0 6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2z\"/>";

        /// <summary>
        /// The table's data source. Each successful load replaces it as a whole, so a failed reload
        /// leaves the previous rows on screen.
        /// </summary>
        private List<DortevexPartnerResponse> _partnerList = new();
        /// <summary>
        /// Holds the row the table reports as selected through SelectedItem and
        /// SelectedItemChanged. It starts as an empty instance rather than null.
        /// </summary>
        private DortevexPartnerResponse _partner = new();
        /// <summary>
        /// When this is empty or whitespace, every row passes the filter.
        /// </summary>
        private string _searchString = "";
        /// <summary>
        /// Becomes true once the first load finishes, whether it succeeded or not, so the table
        /// appears even when the initial request fails.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Binds the string isdel flag to a checkbox. "Y" reads as checked, and any other text,
        /// including null, reads as unchecked. Going back, true gives "Y", and false or null gives
        /// "N".
        /// </summary>
        private BoolConverter<string> YesNoToBoolConverter = new BoolConverter<string>
        {
            GetFunc = value => value.GetValueOrDefault() ? "Y" : "N",
            SetFunc = text => text == "Y"
        };

        [Inject] private IStringLocalizer<PartnerApproval> _localizer { get; set; }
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
        /// The flag is set only after the awaited load, so the first render that passes the _loaded
        /// check already has the fetched rows, or an empty list on failure.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await GetPartnersAsync();
            _loaded = true;
        }

        /// <summary>
        /// Shared by initial load, the reload button and the post-delete refresh. On success the
        /// data is copied into a new list. Otherwise each server message is shown as an error
        /// snackbar and _partnerList keeps its old contents.
        /// </summary>
        private async Task GetPartnersAsync()
        {
            var response = await _dortevexPartnerManager.GetAllAsync(null, "APPROVED");
            if (response.Succeeded)
            {
                _partnerList = response.Data.ToList();
            }
            else
            {
                foreach (var message in response.Messages)
                {
                    _snackBar.Add(message, MudBlazor.Severity.Error);
                }
            }
        }

        /// <summary>
        /// MudTable calls this for each item on every render. A row matches when any of six text
        /// fields contains the search string, ignoring case, and "?." with "== true" skips null
        /// fields. For example, "kim" matches a first_name of "KIM". The isdel, regdt and
        /// PartnerStateText columns are not searched.
        /// </summary>
        private bool Search(DortevexPartnerResponse partner)
        {
            if (string.IsNullOrWhiteSpace(_searchString))
                return true;
            if (partner.rider_id?.Contains(_searchString, StringComparison.OrdinalIgnoreCase) == true)
                return true;
            if (partner.first_name?.Contains(_searchString, StringComparison.OrdinalIgnoreCase) == true)
                return true;
            if (partner.mobile_phone?.Contains(_searchString, StringComparison.OrdinalIgnoreCase) == true)
                return true;
            if (partner.address?.Contains(_searchString, StringComparison.OrdinalIgnoreCase) == true)
                return true;
            if (partner.address2?.Contains(_searchString, StringComparison.OrdinalIgnoreCase) == true)
                return true;
            if (partner.memo?.Contains(_searchString, StringComparison.OrdinalIgnoreCase) == true)
                return true;
            return false;
        }

        /// <summary>
        /// Routes by the numeric rider_idx. The delete path uses the rider_id string instead.
        /// </summary>
        private void ViewDetail(int riderIdx)
        {
            
           _navigationManager.NavigateTo($"/dortevex_partners/{riderIdx}");
           
        }

        /// <summary>
        /// Shows a confirmation dialog whose text names partnerId. Cancelling or closing the dialog
        /// leaves everything unchanged. It is invoked from a plain Action inside an EventCallback,
        /// so the callback's automatic re-render runs at the first await, before the dialog is
        /// answered. The explicit StateHasChanged below is what makes the reloaded list appear.
        /// </summary>
        private async void DeletePartner(string partnerId)
        {
            var parameters = new DialogParameters();
            parameters.Add(nameof(DeleteOrderModal.ContentText), partnerId+ " 파트너를 삭제하시겠습니까? 이 작업은 되돌릴 수 없습니다.");
            parameters.Add(nameof(DeleteOrderModal.ButtonText), "삭제");
            parameters.Add(nameof(DeleteOrderModal.Color), MudBlazor.Color.Error);
            var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.ExtraSmall };
            var dialog = _dialogService.Show<DeleteOrderModal>("탈퇴", parameters, options);
            var result = await dialog.Result;
            if (!result.Canceled)
            {
                // Only the response's success flag is checked. On failure, a fixed error snackbar
                // is shown instead of any server message.
                var response = await _dortevexPartnerManager.DeletePartner(partnerId);
                if (response.success)
                {
                    _snackBar.Add("삭제가 성공하였습니다.", MudBlazor.Severity.Success);
                    await GetPartnersAsync();
                    StateHasChanged();
                }
                else
                {
                    _snackBar.Add("삭제가 실패하였습니다.", MudBlazor.Severity.Error);
                }
            }
        }

        /// <summary>
        /// Sequence numbers are fixed literals so Blazor's diff can match frames between renders.
        /// The early return after the spinner means the table frames exist only once _loaded is
        /// true.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Lets the table container scroll when the columns are wider than the page.
            builder.AddMarkupContent(0, "<style>\r\n    .mud-table-container {\r\n        overflow: auto;\r\n    }\r\n</style>\r\n\r\n");
            builder.OpenComponent<HeroTitle>(1);
            builder.AddAttribute(2, "Title", "파트너승인처리");
            builder.AddAttribute(3, "Description", "어딜 파트너 승인관리");
            builder.CloseComponent();
            if (!_loaded)
            {
                builder.OpenComponent<MudProgressCircular>(4);
                builder.AddAttribute(5, "Color", Color.Primary);
                builder.AddAttribute(6, "Indeterminate", true);
                builder.CloseComponent();
                return;
            }
            builder.OpenComponent<MudTable<DortevexPartnerResponse>>(7);
            builder.AddAttribute(8, "Hover", true);
            builder.AddAttribute(9, "Elevation", 25);
            builder.AddAttribute(10, "Items", _partnerList);
            builder.AddAttribute(11, "Dense", true);
            builder.AddAttribute(12, "Bordered", false);
            builder.AddAttribute(13, "Striped", true);
            // The filter is passed as a delegate rather than a precomputed list. Each render
            // re-applies it to _partnerList with the current _searchString.
            builder.AddAttribute(14, "Filter", new Func<DortevexPartnerResponse, bool>(Search));
            builder.AddAttribute(15, "SelectedItem", _partner);
            // Keeps _partner in step with the row the user clicks, so the next render passes the
            // same SelectedItem back to the table.
            builder.AddAttribute(16, "SelectedItemChanged", EventCallback.Factory.Create<DortevexPartnerResponse>(this, value => _partner = value));
            builder.AddAttribute(17, "ToolBarContent", (RenderFragment)BuildToolBar);
            builder.AddAttribute(18, "HeaderContent", (RenderFragment)BuildHeader);
            // Converts BuildRow into the RenderFragment<T> the table expects. MudTable supplies
            // each item, and the inner lambda receives the builder for that row.
            builder.AddAttribute(19, "RowTemplate", (RenderFragment<DortevexPartnerResponse>)(partner => row => BuildRow(row, partner)));
            // Places the stock TablePager under the table with no attributes set.
            builder.AddAttribute(20, "PagerContent", (RenderFragment)(pager =>
            {
                pager.OpenComponent<TablePager>(21);
                pager.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the area above the table. The reload button binds GetPartnersAsync directly, so
        /// the EventCallback awaits the load and re-renders after it completes. MudSpacer pushes
        /// the search field to the far side.
        /// </summary>
        private void BuildToolBar(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "justify-center mud-text-align-center");
            builder.OpenComponent<MudButton>(2);
            builder.AddAttribute(3, "DropShadow", false);
            builder.AddAttribute(4, "Variant", Variant.Filled);
            builder.AddAttribute(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GetPartnersAsync));
            builder.AddAttribute(6, "StartIcon", RefreshIcon);
            builder.AddAttribute(7, "IconColor", Color.Surface);
            builder.AddAttribute(8, "Color", Color.Secondary);
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(content => content.AddContent(10, _localizer["Reload"].Value)));
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenComponent<MudSpacer>(11);
            builder.CloseComponent();
            builder.OpenComponent<MudTextField<string>>(12);
            // Immediate makes ValueChanged fire on each keystroke instead of on blur, so the
            // filter and highlighting follow typing.
            builder.AddAttribute(13, "Immediate", true);
            builder.AddAttribute(14, "FullWidth", false);
            builder.AddAttribute(15, "Placeholder", "검색");
            builder.AddAttribute(16, "Adornment", Adornment.End);
            builder.AddAttribute(17, "AdornmentIcon", SearchIcon);
            builder.AddAttribute(18, "IconSize", Size.Medium);
            builder.AddAttribute(19, "Class", "mt-0 mb-3");
            builder.AddAttribute(20, "Value", _searchString);
            builder.AddAttribute(21, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _searchString = value));
            builder.CloseComponent();
        }

        /// <summary>
        /// The header order must match the cell order in BuildRow: eight sortable columns followed
        /// by the right-aligned actions column.
        /// </summary>
        private void BuildHeader(RenderTreeBuilder builder)
        {
            AddSortableHeader(builder, x => x.first_name, "이름");
            AddSortableHeader(builder, x => x.rider_id, "계정");
            AddSortableHeader(builder, x => x.mobile_phone, "전화번호");
            AddSortableHeader(builder, x => x.address, "주소");
            AddSortableHeader(builder, x => x.address2, "상세주소");
            AddSortableHeader(builder, x => x.isdel, "탈퇴");
            AddSortableHeader(builder, x => x.regdt, "등록일");
            AddSortableHeader(builder, x => x.PartnerStateText, "가입상태");
            builder.OpenComponent<MudTh>(10);
            builder.AddAttribute(11, "Style", "text-align:right");
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(content => content.AddContent(13, "Actions")));
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps a MudTableSortLabel inside a MudTh for one column. Because sortBy returns object,
        /// each key is boxed, and sorting compares those boxed values, such as the dates from
        /// regdt.
        /// </summary>
        private static void AddSortableHeader(RenderTreeBuilder builder, Func<DortevexPartnerResponse, object> sortBy, string title)
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudTableSortLabel<DortevexPartnerResponse>>(2);
                header.AddAttribute(3, "SortBy", sortBy);
                header.AddAttribute(4, "ChildContent", (RenderFragment)(label => label.AddContent(5, title)));
                header.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Emits one row's cells in the same order as the header. Five text columns and the state
        /// column go through AddHighlightedCell, while the deletion flag and registration date get
        /// custom cells.
        /// </summary>
        private void BuildRow(RenderTreeBuilder builder, DortevexPartnerResponse partner)
        {
            AddHighlightedCell(builder, "이름", partner.first_name);
            AddHighlightedCell(builder, "계정", partner.rider_id);
            AddHighlightedCell(builder, "전화번호", partner.mobile_phone);
            AddHighlightedCell(builder, "주소", partner.address);
            AddHighlightedCell(builder, "활동지역", partner.address2);

            builder.OpenComponent<MudTd>(10);
            builder.AddAttribute(11, "DataLabel", "탈퇴");
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudCheckBox<string>>(13);
                cell.AddAttribute(14, "Converter", YesNoToBoolConverter);
                // The checkbox is display-only. Because it is disabled, the user cannot trigger
                // ValueChanged, and isdel changes only through the delete flow and reload.
                cell.AddAttribute(15, "Disabled", true);
                cell.AddAttribute(16, "Value", partner.isdel);
                // This handler writes straight into the row object rather than going through the
                // converter's reverse path.
                cell.AddAttribute(17, "ValueChanged", EventCallback.Factory.Create<string>(this, value => partner.isdel = value));
                cell.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(18);
            builder.AddAttribute(19, "DataLabel", "등록일");
            // Formats regdt with a two-digit year, month and day separated by slashes. This text
            // is not part of the search.
            builder.AddAttribute(20, "ChildContent", (RenderFragment)(cell => cell.AddContent(21, partner.regdt.ToString("yy/MM/dd"))));
            builder.CloseComponent();

            AddHighlightedCell(builder, "가입상태", partner.PartnerStateText);

            builder.OpenComponent<MudTd>(22);
            builder.AddAttribute(23, "DataLabel", "Actions");
            builder.AddAttribute(24, "Style", "text-align:right");
            builder.AddAttribute(25, "ChildContent", (RenderFragment)(cell =>
            {
                // The action menu is built only when isdel is exactly "N". Rows with "Y", null or
                // any other value get an empty actions cell, so deleted partners cannot be opened
                // or deleted again from here.
                if (partner.isdel == "N")
                {
                    cell.OpenComponent<MudMenu>(26);
                    cell.AddAttribute(27, "Icon", MoreIcon);
                    cell.AddAttribute(28, "Dense", true);
                    cell.AddAttribute(29, "AnchorOrigin", Origin.TopRight);
                    cell.AddAttribute(30, "TransformOrigin", Origin.TopRight);
                    cell.AddAttribute(31, "ChildContent", (RenderFragment)(menu =>
                    {
                        AddMenuItem(menu, "상세보기", () => ViewDetail(partner.rider_idx));
                        // The rider_id string is passed here, and it is also the text shown in the
                        // confirmation dialog.
                        AddMenuItem(menu, "탈퇴처리", () => DeletePartner(partner.rider_id));
                    }));
                    cell.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders text through MudHighlighter using the same _searchString as the filter. In a
        /// matching row, the matched part of each highlighted column is marked, which shows the
        /// user which field caused the match.
        /// </summary>
        private void AddHighlightedCell(RenderTreeBuilder builder, string label, string text)
        {
            builder.OpenComponent<MudTd>(0);
            builder.AddAttribute(1, "DataLabel", label);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudHighlighter>(3);
                cell.AddAttribute(4, "Text", text);
                cell.AddAttribute(5, "HighlightedText", _searchString);
                cell.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps a synchronous Action in an EventCallback so the component re-renders after a
        /// click. When the action starts async work without awaiting it, that re-render happens
        /// before the work finishes.
        /// </summary>
        private void AddMenuItem(RenderTreeBuilder builder, string text, Action action)
        {
            builder.OpenComponent<MudMenuItem>(0);
            // OnClick also answers a tap on touch screens.
            builder.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, action));
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(4, text)));
            builder.CloseComponent();
        }
    }
}
