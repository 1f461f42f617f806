/*
 * Suppresses the Blazor analyzer warning BL0005, which flags assigning component parameters from
 * outside their component. The component is a MudBlazor dialog that collects a delivery
 * destination for one order and sends it to the order manager as a sort job request. All input
 * goes into the single `_sortJobModel` object. It is seeded with `OrderIdx` at initialization,
 * then filled either by picking an earlier address found by phone number (the
 * `DeliveryAddrSearchResult` setter) or by picking a map keyword result (`DeliveryChanged`), and
 * single fields are set through small setter helpers. The hand-built render tree wraps everything
 * in an `EditForm` with a FluentValidation validator, whose reference enables the Update button. A
 * valid submit calls `SubmitAsync`, which reports the outcome in a snackbar and closes the dialog
 * only on success.
 */
#pragma warning disable BL0005 
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Blazored.LocalStorage;
using admin_web.Client.Infrastructure.Authentication;
using admin_web.Client.Infrastructure.Managers.Identity.Users;
using admin_web.Client.Infrastructure.Managers.Preferences;
using admin_web.Shared.Wrapper;
using admin_web.Client.Infrastructure.Managers.Interceptors;
using System.Collections.Generic;
using admin_web.Client.Infrastructure.Managers.Identity.Account;
using admin_web.Client.Infrastructure.Managers.Identity.Authentication;
using System.Linq;
using admin_web.Client.Infrastructure.Managers.UrbanDelivery.Policies;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Settlement;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Orders;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Partners;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Users;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Printing;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Maps;
using admin_web.Application.Responses.UrbanDelivery;
using System.Security.Claims;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using admin_web.Application.Requests.Urbandelivery;
using Blazored.FluentValidation;


namespace admin_web.Client.Pages.DortevexOrders
{
    [Authorize]
    public partial class SortOrderModal : ComponentBase
    {
        /// <summary>
        /// Supplied by whoever opens the dialog; it is copied into the request only once, in
        /// `OnInitializedAsync`, so a later change to this parameter does not reach
        /// `_sortJobModel`.
        /// </summary>
        [Parameter]
        public int OrderIdx {get;set;}

        /// <summary>
        /// Cascaded by the dialog host; both `Cancel` and a successful submit end the dialog
        /// through this instance.
        /// </summary>
        [CascadingParameter] private MudDialogInstance MudDialog { get; set; }

        /// <summary>
        /// Used by `DeliveryChanged` to turn a chosen road address into lot-address parts.
        /// </summary>
        [Inject] private IKakaoMapManager _kakaoMapManager { get; set; }
        [Inject] private IDortevexPrintingManager _dortevexPrintingManager { get; set; }
        [Inject] private IDortevexPolicyManager _dortevexPolicyManager { get; set; }
        [Inject] private IDortevexSettlementManager _dortevexSettlementManager { get; set; }
        /// <summary>
        /// Serves both the phone-number address search and the final sort job submission.
        /// </summary>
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
        /// Only copies `OrderIdx` into the request; the awaited completed task finishes at once,
        /// and any exception is written to the console rather than shown to the user.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {

                _sortJobModel.OrderIdx = OrderIdx;

                await Task.CompletedTask;
            }
			catch (Exception e)
			{
                Console.WriteLine(e.Message);
			}
        }

        private void Cancel() => MudDialog.Cancel();

        /// <summary>
        /// Assigned by the reference capture in `BuildRenderTree`, so it is set only after the form
        /// has rendered.
        /// </summary>
        private FluentValidationValidator _fluentValidationValidator;

        /// <summary>
        /// Runs every rule set of the validator; it is read during rendering to decide whether the
        /// Update button is disabled.
        /// </summary>
        private bool Validated => _fluentValidationValidator.Validate(options => options.IncludeAllRuleSets());


        /// <summary>
        /// Reached through `OnValidSubmit`. On failure the result is cast to
        /// `IBackendResult&lt;string&gt;` so its `data` can be shown with the status code, and the
        /// dialog stays open for another try.
        /// </summary>
        private async Task SubmitAsync()
        {
            try
            {
                var result = await _dortevexOrderManager.SortJobAsync(_sortJobModel);
                if (result.success)
                {
                    _snackBar.Add("주문생성성", Severity.Success);
                   
                    MudDialog.Close();
                }
                else
                {
                    var objectResult = result as IBackendResult<string>;
                    _snackBar.Add($"주문생성 실패:{result.statusCode}-{objectResult.data}", Severity.Error);
                }
            }
            catch (Exception e)
            {
                _snackBar.Add(e.Message, Severity.Error); 
            }

        }

        /// <summary>
        /// Current value of the keyword picker; replaced both here and by the address-search
        /// setter, so the picker shows whichever address was chosen last.
        /// </summary>
        private KakaoKeywordResult _deliveryKeyword { get; set; }

        /// <summary>
        /// Road address and coordinates are stored before the lot-address lookup is awaited. If
        /// that lookup throws, only the three lot fields are cleared, and the new road address and
        /// coordinates stay in the request.
        /// </summary>
        private async Task DeliveryChanged(KakaoKeywordResult result)
        {
            try
            {

                _deliveryKeyword = result;
                this._sortJobModel.DeliveryAddr = result.Address;
                this._sortJobModel.DeliveryLat = result.Lat;
                this._sortJobModel.DeliveryLng = result.Lng;
                //지번주소 가져오기
                var kakaoLotAddr = await this._kakaoMapManager.RoadAddrToLotAddr(result.Address);

                // Depth 1 to 3 of the lookup result map in order onto `DeliveryLotAddr1` to
                // `DeliveryLotAddr3`.
                this._sortJobModel.DeliveryLotAddr1 = kakaoLotAddr.AddrDepth1;
                this._sortJobModel.DeliveryLotAddr2 = kakaoLotAddr.AddrDepth2;
                this._sortJobModel.DeliveryLotAddr3 = kakaoLotAddr.AddrDepth3;


            }
            catch (Exception e)
            {
                _snackBar.Add(e.Message, Severity.Error);
                this._sortJobModel.DeliveryLotAddr1 = null;
                this._sortJobModel.DeliveryLotAddr2 = null;
                this._sortJobModel.DeliveryLotAddr3 = null;
            }
        }

         

        private DortevexOrderAddrResponse _deliveryAddrSearchResult;
        /// <summary>
        /// Assigning this property overwrites the delivery fields of the request and rebuilds
        /// `_deliveryKeyword` from the same address and coordinates. A null value sets the string
        /// fields to null and the coordinates to 0.
        /// </summary>
        private DortevexOrderAddrResponse DeliveryAddrSearchResult 
        {            
            get => _deliveryAddrSearchResult;
            set
            {
                _deliveryAddrSearchResult = value;
                this._sortJobModel.DeliveryPhone = value?.mobile_phone;
                this._sortJobModel.DeliveryName = value?.first_name;
                this._sortJobModel.DeliveryAddr = value?.address;
                this._sortJobModel.DeliveryAddr2 = value?.address2;
                this._sortJobModel.DeliveryLotAddr1 = value?.lot_address_1;
                this._sortJobModel.DeliveryLotAddr2 = value?.lot_address_2;
                this._sortJobModel.DeliveryLotAddr3 = value?.lot_address_3;
                this._sortJobModel.DeliveryLat = value?.lat ?? 0;
                this._sortJobModel.DeliveryLng = value?.lng ?? 0;
                this._deliveryKeyword = new KakaoKeywordResult
                {
                    Address = value?.address,
                    Lat = value?.lat ?? 0,
                    Lng = value?.lng ?? 0,
                };
            }
        }

        /// <summary>
        /// An empty phone number or a failed call yields an empty list. Otherwise the results get a
        /// reset entry in front that carries only the searched phone number, with null name and
        /// address and 0 coordinates. Picking it through the setter therefore keeps `DeliveryPhone`
        /// but clears name, address and coordinates.
        /// </summary>
        private async Task<IEnumerable<DortevexOrderAddrResponse>> OrderAddrSearch(string mobilePhone)
        {
            if (string.IsNullOrEmpty(mobilePhone))
                return Array.Empty<DortevexOrderAddrResponse>();

            // 50 is passed as the second argument together with the typed phone number.
            var result = await this._dortevexOrderManager.GetOrderAddrs(mobilePhone, 50);
            if (!result.Succeeded)
                return Array.Empty<DortevexOrderAddrResponse>();

            var addrs = result.Data;
            var resetAddr = new DortevexOrderAddrResponse
            {
                mobile_phone = mobilePhone,
                address = null,
                address2 = null,
                first_name = null,
                lat = 0,
                lng = 0
            };

            return addrs.Prepend(resetAddr);

        }

        /// <summary>
        /// The one request object: the model of the `EditForm`, the target of every setter here,
        /// and the payload of `SortJobAsync`.
        /// </summary>
        private DortevexSortJobRequest _sortJobModel { get; set; } = new DortevexSortJobRequest();

        /// <summary>
        /// Goes through the property rather than the backing field, so the setter's copy into the
        /// request also runs.
        /// </summary>
        private void SetDeliveryAddrSearchResult(DortevexOrderAddrResponse value) => DeliveryAddrSearchResult = value;

        private void SetDeliveryName(string value) => _sortJobModel.DeliveryName = value;

        private void SetDeliveryAddr2(string value) => _sortJobModel.DeliveryAddr2 = value;

        private void SetDeliveryCompany(string value) => _sortJobModel.DeliveryCompany = value;

        private void SetDeliveryJob(string value) => _sortJobModel.DeliveryJob = value;

        private void SetDeliveryAlias(string value) => _sortJobModel.DeliveryAlias = value;

        private static void RenderDeliveryHeader(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<b>배송지</b>");
        }

        /// <summary>
        /// Text shown in the search box for a selected entry: null for no selection, otherwise the
        /// phone number, or an empty string if that is null.
        /// </summary>
        private static string AddrToString(DortevexOrderAddrResponse addr)
        {
            if (addr == null)
                return null;
            return addr.mobile_phone ?? "";
        }

        /// <summary>
        /// Each suggestion reads name/phone/address/address2 followed by the third lot-address part
        /// in parentheses. Null members interpolate as empty text.
        /// </summary>
        private static RenderFragment AddrItemTemplate(DortevexOrderAddrResponse addr) => builder =>
        {
            builder.OpenComponent<MudText>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(textBuilder =>
                textBuilder.AddContent(2, $"{addr.first_name}/{addr.mobile_phone}/{addr.address}/{addr.address2} ({addr.lot_address_3})")));
            builder.CloseComponent();
        };

        /// <summary>
        /// Same pattern as `AddrToString`, but shows the keyword's address.
        /// </summary>
        private static string KeywordToString(KakaoKeywordResult keyword)
        {
            if (keyword == null)
                return null;
            return keyword.Address ?? "";
        }

        /// <summary>
        /// Concatenation turns a null place name or address into empty text, so the line still
        /// renders.
        /// </summary>
        private static RenderFragment KeywordItemTemplate(KakaoKeywordResult keyword) => builder =>
        {
            builder.OpenComponent<MudText>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(textBuilder =>
                textBuilder.AddContent(2, keyword.PlaceName + " (" + keyword.Address + ")")));
            builder.CloseComponent();
        };

        /// <summary>
        /// The sequence numbers are fixed constants, so the diff can match frames between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<EditForm>(0);
            builder.AddAttribute(1, "Model", _sortJobModel);
            // `SubmitAsync` runs only after the form's validation passes.
            builder.AddAttribute(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SubmitAsync));
            builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
            {
                formBuilder.OpenComponent<FluentValidationValidator>(4);
                // Keeps the validator instance that `Validated` depends on.
                formBuilder.AddComponentReferenceCapture(5, value => _fluentValidationValidator = (FluentValidationValidator)value);
                formBuilder.CloseComponent();

                formBuilder.OpenComponent<MudBlazor.MudDialog>(6);
                formBuilder.AddAttribute(7, "TitleContent", (RenderFragment)(titleBuilder =>
                {
                    titleBuilder.OpenComponent<MudText>(8);
                    titleBuilder.AddAttribute(9, "Typo", Typo.h6);
                    titleBuilder.AddAttribute(10, "ChildContent", (RenderFragment)(textBuilder =>
                        textBuilder.AddContent(11, "배송지 분류")));
                    titleBuilder.CloseComponent();
                }));
                // The body sits in a container capped at 80% of the viewport height with vertical
                // scrolling; `BuildDialogContent` renders the fields inside it.
                formBuilder.AddAttribute(12, "DialogContent", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.OpenComponent<MudContainer>(13);
                    contentBuilder.AddAttribute(14, "Style", "max-height:80vh; padding-left:0px; padding-right:0px; overflow-y:scroll;");
                    contentBuilder.AddAttribute(15, "ChildContent", (RenderFragment)BuildDialogContent);
                    contentBuilder.CloseComponent();
                }));
                formBuilder.AddAttribute(16, "DialogActions", (RenderFragment)(actionsBuilder =>
                {
                    actionsBuilder.OpenComponent<MudButton>(17);
                    actionsBuilder.AddAttribute(18, "Variant", Variant.Filled);
                    actionsBuilder.AddAttribute(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                    actionsBuilder.AddAttribute(20, "ChildContent", (RenderFragment)(textBuilder =>
                        textBuilder.AddContent(21, "Cancel")));
                    actionsBuilder.CloseComponent();

                    actionsBuilder.OpenComponent<MudButton>(22);
                    actionsBuilder.AddAttribute(23, "Variant", Variant.Filled);
                    actionsBuilder.AddAttribute(24, "ButtonType", ButtonType.Submit);
                    // Computed when the actions render, so the button state follows validation
                    // only as often as the component re-renders.
                    actionsBuilder.AddAttribute(25, "Disabled", !Validated);
                    actionsBuilder.AddAttribute(26, "Color", Color.Success);
                    actionsBuilder.AddAttribute(27, "ChildContent", (RenderFragment)(textBuilder =>
                        textBuilder.AddContent(28, "Update")));
                    actionsBuilder.CloseComponent();
                }));
                formBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
