/*
 * Renders an admin page, open only to authenticated users meeting a permission policy, that
 * estimates a delivery fare between two addresses and shows its breakdown. Source and Dest hold
 * the chosen keyword-search results. The fare button from BuildFareInput stays disabled until both
 * have a non-blank address. Clicking it runs GetFare, which asks the order manager for an estimate
 * and stores the response, the total price and the guide lines. BuildRenderTree draws a title,
 * then a spinner until initialization sets _loaded, then a MudGrid built through the AddItem and
 * AddCard helpers. The detail and guide cards read PriceResponse, so they stay empty or hidden
 * until an estimate succeeds.
 */
using admin_web.Client.Infrastructure.Authentication;
using admin_web.Client.Infrastructure.Extensions;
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
using Microsoft.JSInterop;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace admin_web.Client.Pages.DortevexSettlement
{
    [Microsoft.AspNetCore.Authorization.Authorize]
    [Authorize(Policy = "Permissions.Products.View")]
    [Microsoft.AspNetCore.Components.Route("/dortevex_settlement/price_estimate")]
    public partial class PriceEstimate : ComponentBase
    {
        /// <summary>
        /// SVG path markup used as the Icon of each guide list item in BuildGuide.
        /// </summary>
        private const string GuideIcon = "<path d=\"M10 17l5-5-5-5v10z\"/><path d=\"M0 24V0h24v24H0z\" fill=\"none\"/>";

        /// <summary>
        /// Static fragment that writes a bold fare label as raw markup, so the tags render as HTML
        /// rather than escaped text.
        /// </summary>
        private static readonly RenderFragment FareLabel = builder => builder.AddMarkupContent(44, "<b>요금</b>");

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
        /// False until OnInitializedAsync finishes; while it is false, BuildRenderTree shows only
        /// the title and a spinner.
        /// </summary>
        private bool _loaded;
        protected override async Task OnInitializedAsync()
        {
            await Task.CompletedTask;
            _loaded = true;
        }
        /// <summary>
        /// These start as empty results rather than null so the Address checks in BuildFareInput
        /// can read them before anything is selected; until then their Address is null.
        /// </summary>
        private KakaoKeywordResult Source { get; set; } = new KakaoKeywordResult();
        private KakaoKeywordResult Dest { get; set; } = new KakaoKeywordResult();
        private async Task GetFare()
        {
            // Only the two address strings are sent; place names and other fields of the keyword
            // results are not used.
            var resp = await _dortevexOrderManager.GetEstimatedFareAsync(Source.Address, Dest.Address);
            if (resp.Succeeded)
            {
                _snackBar.Add("요금생성 성공", Severity.Success);

                // On success the whole response is kept for the detail card, and a null fare_total
                // becomes a Price of 0 through GetValueOrDefault.
                PriceResponse = resp.Data;
                Price = resp.Data.fare_total.GetValueOrDefault();
                try
                {
                    // The guide field is expected to hold a JSON array of strings; for example,
                    // ["a","b"] yields two list items. Malformed or null text throws, and the
                    // catch replaces the list with one fallback line instead of failing the click.
                    Guide = JsonSerializer.Deserialize<string[]>(resp.Data.guide);
                } 
                catch(Exception)
                {
                    Guide = new[] { "deserialize failed" };
                }
            }
            else
            {
                // On failure PriceResponse, Price and Guide keep their previous values, so an
                // earlier estimate stays on screen.
                _snackBar.Add("요금생성 실패", Severity.Error);
            }

            // Requests a re-render so the cards and the price field show the new values.
            StateHasChanged();
        }
        private admin_web.Application.Responses.UrbanDelivery.DortevexEstimatedFareResponse PriceResponse { get; set; }
        private int Price { get; set; }
        /// <summary>
        /// Starts empty so BuildGuide can iterate it before any estimate arrives.
        /// </summary>
        private string[] Guide { get; set; } = new string[0];

        /// <summary>
        /// Stores the chosen search result; the fare button's Disabled state is recomputed from it
        /// on the next render.
        /// </summary>
        private void SetSource(KakaoKeywordResult value)
        {
            Source = value;
        }

        private void SetDest(KakaoKeywordResult value)
        {
            Dest = value;
        }

        /// <summary>
        /// Text shown for a result: null stays null, while a result without an address becomes an
        /// empty string.
        /// </summary>
        private static string KeywordToString(KakaoKeywordResult result)
        {
            return result == null ? null : result.Address ?? "";
        }

        /// <summary>
        /// Item template that shows the place name followed by the address in parentheses, such as
        /// "Name (Address)".
        /// </summary>
        private static RenderFragment KeywordItemTemplate(KakaoKeywordResult result) => builder =>
        {
            builder.OpenComponent<MudText>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(text =>
                text.AddContent(2, result.PlaceName + " (" + result.Address + ")")));
            builder.CloseComponent();
        };

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The style block lets MudBlazor table containers scroll when their content overflows.
            builder.AddMarkupContent(0, "<style>\r\n    .mud-table-container {\r\n        overflow: auto;\r\n    }\r\n</style>\r\n\r\n");
            builder.OpenComponent<HeroTitle>(1);
            builder.AddAttribute(2, "Title", "요금조회");
            builder.CloseComponent();
            // Before initialization completes, only the spinner is rendered and the method returns
            // without building the grid.
            if (!_loaded)
            {
                builder.OpenComponent<MudProgressCircular>(3);
                builder.AddAttribute(4, "Color", Color.Primary);
                builder.AddAttribute(5, "Indeterminate", true);
                builder.CloseComponent();
                return;
            }
            builder.OpenComponent<MudGrid>(6);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)BuildGrid);
            builder.CloseComponent();
        }

        private void BuildGrid(RenderTreeBuilder builder)
        {
            // At md width the search panel spans 9 of 12 columns, the info column 4 and the guide
            // 8; on xs and sm each item fills the row. Sequence numbers are spaced because AddItem
            // uses sequence through sequence+4, such as 8 to 12 and 70 to 74.
            AddItem(builder, 8, 9, (RenderFragment)BuildSearchPanel);
            AddItem(builder, 70, 4, (RenderFragment)BuildInfoColumn);
            // The guide card appears only once an estimate has succeeded.
            if (PriceResponse != null)
            {
                AddItem(builder, 197, 8, (RenderFragment)(item =>
                    AddCard(item, 202, null, "안내사항", false, (RenderFragment)BuildGuide)));
            }
        }

        /// <summary>
        /// Opens a MudItem at sequence and sets xs and sm to 12 and md to the given width on the
        /// next four sequence numbers, so callers must leave a gap of at least five between calls.
        /// </summary>
        private static void AddItem(RenderTreeBuilder builder, int sequence, int md, RenderFragment content)
        {
            builder.OpenComponent<MudItem>(sequence);
            builder.AddAttribute(sequence + 1, "xs", 12);
            builder.AddAttribute(sequence + 2, "sm", 12);
            builder.AddAttribute(sequence + 3, "md", md);
            builder.AddAttribute(sequence + 4, "ChildContent", content);
            builder.CloseComponent();
        }

        private void BuildInfoColumn(RenderTreeBuilder builder)
        {
            // Both cards use four sequence numbers each (75 to 78 and 155 to 158), so their ranges
            // do not overlap.
            AddCard(builder, 75, null, "상세", true, (RenderFragment)BuildDetails);
            AddCard(builder, 155, "mt-5", "요금 계산 공식", true, (RenderFragment)BuildFormula);
        }

        /// <summary>
        /// Builds an elevated card with a title header and the given content, using sequence
        /// through sequence+3; sequence+1 is skipped when cssClass is null. When padded is true,
        /// the content area gets a fixed 26px padding through an important inline style.
        /// </summary>
        private static void AddCard(RenderTreeBuilder builder, int sequence, string cssClass, string title, bool padded, RenderFragment content)
        {
            builder.OpenComponent<MudCard>(sequence);
            if (cssClass != null)
            {
                builder.AddAttribute(sequence + 1, "Class", cssClass);
            }
            builder.AddAttribute(sequence + 2, "Elevation", 25);
            builder.AddAttribute(sequence + 3, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardHeader>(0);
                card.AddAttribute(1, "ChildContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudText>(2);
                    header.AddAttribute(3, "Typo", Typo.body1);
                    header.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(5, title)));
                    header.CloseComponent();
                }));
                card.CloseComponent();
                card.OpenComponent<MudCardContent>(6);
                if (padded)
                {
                    card.AddAttribute(7, "Class", "pa-46");
                    card.AddAttribute(8, "Style", "padding:26px!important");
                }
                card.AddAttribute(9, "ChildContent", content);
                card.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildDetails(RenderTreeBuilder builder)
        {
            // Writes nothing until an estimate exists, which leaves the detail card body empty.
            if (PriceResponse == null)
            {
                return;
            }
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column");
            // Each line shows a bold label, the raw value and its unit: distances in km, times in
            // minutes and fares in won.
            AddDetail(builder, 2, null, "도보거리", PriceResponse?.walk_distance, " km");
            AddDetail(builder, 3, null, "도보시간", PriceResponse?.walk_time, " 분");
            AddDetail(builder, 4, "mt-5", "대중교통거리", PriceResponse?.transit_distance, " km");
            AddDetail(builder, 5, null, "대중교통시간", PriceResponse?.transit_time, " 분");
            AddDetail(builder, 6, "mt-5", "기본요금", PriceResponse?.fare_basic, " 원");
            AddDetail(builder, 7, null, "도보요금", PriceResponse?.fare_walk, " 원");
            AddDetail(builder, 8, null, "시간요금", PriceResponse?.fare_time, " 원");
            AddDetail(builder, 9, null, "대중교통요금", PriceResponse?.fare_transitfee, " 원");
            AddDetail(builder, 10, "mt-5", "총소요시간", PriceResponse?.total_time, " 분");
            AddDetail(builder, 11, "mt-5", "총요금", PriceResponse?.fare_total, " 원");
            builder.CloseElement();
        }

        /// <summary>
        /// The value is added as an object, so a null field renders nothing between the label and
        /// the unit.
        /// </summary>
        private static void AddDetail(RenderTreeBuilder builder, int sequence, string cssClass, string label, object value, string unit)
        {
            builder.OpenComponent<MudText>(sequence);
            if (cssClass != null)
            {
                builder.AddAttribute(100, "Class", cssClass);
            }
            builder.AddAttribute(101, "ChildContent", (RenderFragment)(text =>
            {
                // The label is inserted as raw markup to make it bold, while the value and unit
                // are added as escaped text.
                text.AddMarkupContent(0, "<b>" + label + ":</b> ");
                text.AddContent(1, value);
                text.AddContent(2, unit);
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Static description of the fare rules: a 5000-won base fare for subway rides of 30
        /// minutes or less, 250 won per minute after 30 minutes, and 250 won per 100 m of walking,
        /// followed by a link to the policy page.
        /// </summary>
        private static void BuildFormula(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column");
            builder.OpenComponent<MudText>(2);
            builder.AddAttribute(3, "Typo", Typo.h6);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(5, "기본요금")));
            builder.CloseComponent();
            AddFormulaLine(builder, 6, "<b>5000원</b><br>지하철 운행시간 :30분 이하");
            AddFormulaLine(builder, 7, "<b>250원/분</b><br>30분 이후 분당 요금");
            AddFormulaLine(builder, 8, "<b>250원/100m</b><br>도보거리 100m 요금");
            builder.OpenComponent<MudLink>(9);
            builder.AddAttribute(10, "Class", "mt-5");
            builder.AddAttribute(11, "Href", "https://fare-policy.example/fare-calculation");
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(text => text.AddContent(13, "Notion 요금계산정책")));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Each formula line is a spaced MudText whose content is raw markup, so the bold amount
        /// and the line break render as HTML.
        /// </summary>
        private static void AddFormulaLine(RenderTreeBuilder builder, int sequence, string markup)
        {
            builder.OpenComponent<MudText>(sequence);
            builder.AddAttribute(100, "Class", "mt-2");
            builder.AddAttribute(101, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(0, markup)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Creates one list item per Guide string, each with GuideIcon; an empty Guide gives an
        /// empty list.
        /// </summary>
        private void BuildGuide(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudList<string>>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(list =>
            {
                foreach (var line in Guide)
                {
                    list.OpenComponent<MudListItem<string>>(2);
                    list.AddAttribute(3, "Text", line);
                    list.AddAttribute(4, "Icon", GuideIcon);
                    list.CloseComponent();
                }
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(5, "<div class=\"d-flex flex-column\"><ul></ul></div>");
        }

        /// <summary>
        /// Builds a row with a read-only field showing Price beside the fare button, splitting the
        /// row into 10 and 2 of 12 columns.
        /// </summary>
        private void BuildFareInput(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudItem>(49);
            builder.AddAttribute(50, "xs", 10);
            builder.AddAttribute(51, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudTextField<int>>(52);
                item.AddAttribute(53, "ReadOnly", true);
                item.AddAttribute(54, "Value", Price);
                // The field is read-only, so Price changes only through GetFare; this callback
                // just completes the two-way binding.
                item.AddAttribute(55, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) => Price = value));
                item.CloseComponent();
            }));
            builder.CloseComponent();
            builder.OpenComponent<MudItem>(57);
            builder.AddAttribute(58, "xs", 2);
            builder.AddAttribute(59, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudButton>(60);
                item.AddAttribute(61, "Class", "align-self-end mt-6");
                item.AddAttribute(62, "Variant", Variant.Filled);
                item.AddAttribute(63, "Size", Size.Small);
                item.AddAttribute(64, "Color", Color.Info);
                item.AddAttribute(65, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GetFare));
                // Stays disabled until both Source and Dest have a non-blank address, so this
                // button does not call GetFare with a missing endpoint.
                item.AddAttribute(66, "Disabled", string.IsNullOrWhiteSpace(Source.Address) || string.IsNullOrWhiteSpace(Dest.Address));
                item.AddAttribute(67, "ChildContent", (RenderFragment)(text => text.AddContent(68, "요금산정")));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
