/*
 * Loads one partner record by the route id, shows a spinner until that first fetch returns, then
 * draws the page by hand with RenderTreeBuilder: a hero title, a state card, an image card and an
 * editable profile card. Every edit control writes straight into the single _res object, and the
 * two save buttons send different parts of it back through the partner manager. A state save
 * refetches the record and replaces _res, while a profile save keeps the local values. Each Add
 * helper opens its own region, so the sequence numbers inside every helper can start again at
 * zero.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Blazored.LocalStorage;
using admin_web.Client.Infrastructure.Authentication;
using admin_web.Client.Infrastructure.Managers.Identity.Account;
using admin_web.Client.Infrastructure.Managers.Identity.Authentication;
using admin_web.Client.Infrastructure.Managers.Identity.Users;
using admin_web.Client.Infrastructure.Managers.Interceptors;
using admin_web.Client.Infrastructure.Managers.Preferences;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Orders;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Partners;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Printing;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Users;
using admin_web.Client.Infrastructure.Managers.UrbanDelivery.Policies;
using admin_web.Client.Shared.Components;
using MudBlazor;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using admin_web.Application.Responses.UrbanDelivery;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Maps;
using admin_web.Application.Requests.Urbandelivery;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Settlement;

namespace admin_web.Client.Pages.DortevexPartners
{
    using MudBlazor;

    [Authorize]
    [Route("/dortevex_partners/{Id}")]
    public class PartnerProfile : ComponentBase
    {
        /// <summary>
        /// Filled from the {Id} route segment and passed unchecked to GetAsync, so every fetch uses
        /// this value as given.
        /// </summary>
        [Parameter] public string? Id { get; set; }

 

        /// <summary>
        /// False until the first fetch in OnInitializedAsync finishes. While it is false,
        /// BuildRenderTree draws only the title and a spinner.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// The loaded partner record, which stays null until a fetch succeeds. Controls write edits
        /// into it directly and the save methods read from it, so unsaved edits exist only here. A
        /// failed refetch leaves the previous object in place.
        /// </summary>
        private DortevexPartnerResponse? _res;

        /// <summary>
        /// These start as parameters but are overwritten from the record after each successful
        /// fetch. For a first_name of "Kim" the title becomes "Kim 파트너 프로필".
        /// </summary>
        [Parameter] public string? Title { get; set; }
        [Parameter] public string? Description { get; set; }

        /// <summary>
        /// Handler for the state card's save button. It sends rider_idx and state exactly as they
        /// stand on _res. After a success it refetches, which replaces _res with the server's copy
        /// and drops any unsaved edits in the profile card.
        /// </summary>
        private async Task SetPartnerState()
        {   
            DortevexRiderStateRequest request = new DortevexRiderStateRequest { 
                RiderIdx = _res.rider_idx, 
                State = _res.state 
            }; 

            // _res is dereferenced without a check because the button that calls this is drawn
            // only when _res is not null.
            var response = await _dortevexPartnerManager.UpdateRiderStateAsync(request); 

            if (response.Succeeded)
            {
                _snackBar.Add(_localizer["업데이트 성공"], Severity.Success);
                await GetPartnerProfileAsync();
            }
            else
            {
                // Each server message becomes its own error snackbar, and _res keeps the local
                // edits so the user can try again.
                foreach (string message in response.Messages)
                {
                    _snackBar.Add(message, Severity.Error);
                }
            }
        }
        /// <summary>
        /// Sends an anonymous object with snake_case names holding only these six fields. State and
        /// the agreement flags are not included. No refetch follows, so the form keeps showing what
        /// the user typed.
        /// </summary>
        private async Task UpdatePartnerInfo()
        {   
            var updated = await _dortevexPartnerManager.UpdatePartnerInfo(new { 
                rider_idx = _res.rider_idx, 
                first_name = _res.first_name, 
                address= _res.address, 
                address2= _res.address2, 
                mobile_phone= _res.mobile_phone,
                memo = _res.memo
            }); 

            // The result of this call is judged by its success member, whereas the other two
            // manager calls report through Succeeded.
            if (updated.success)
            {
                _snackBar.Add("업데이트 성공", Severity.Success);
               
            }
            else
            {
                _snackBar.Add("업데이트 실패", Severity.Error);
            }
        }


        [Parameter] public string? ImageDataUrl { get; set; }

        /// <summary>
        /// Blazor renders once when this method first yields at the await, so the spinner is
        /// visible while the fetch runs.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await GetPartnerProfileAsync();
            // This is set after the first fetch whether or not it succeeded, so the grid, or the
            // title alone when the fetch failed, renders once this await returns.
            _loaded = true;
        }

        /// <summary>
        /// Maps the "Y"/"N" agreement strings to checkbox state. In GetFunc only true gives "Y", so
        /// false and null both give "N". In SetFunc only the exact text "Y" gives true, so "y",
        /// "N", "" and null all show unchecked.
        /// </summary>
        MudBlazor.BoolConverter<string> YesNoToBoolConverter = new MudBlazor.BoolConverter<string>
        {

            GetFunc = value => value == true ? "Y" : "N", 
            SetFunc = text => text == "Y"
        };


        /// <summary>
        /// Called on first load and after a successful state save. On success it replaces _res and
        /// rebuilds Title and Description from the record. On failure it shows each message as an
        /// error and leaves _res and the title as they were.
        /// </summary>
        private async Task GetPartnerProfileAsync()
        {
            var response = await _dortevexPartnerManager.GetAsync(Id!);
            if (response.Succeeded)
            {
                _res = response.Data!;
                Title = $"{_res.first_name} 파트너 프로필";
                Description = _res.email_address;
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
        /// The sequence numbers are fixed literals, so the renderer's diff matches the same frames
        /// on every render. The title is always drawn first, and then exactly one of three things
        /// follows: the spinner, nothing, or the grid.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<HeroTitle>(0);
            builder.AddAttribute(1, "Title", Title);
            builder.AddAttribute(2, "Description", Description);
            builder.CloseComponent();

            if (!_loaded)
            {
                builder.OpenComponent<MudProgressCircular>(3);
                builder.AddAttribute(4, "Color", Color.Primary);
                builder.AddAttribute(5, "Indeterminate", true);
                builder.CloseComponent();
                return;
            }

            // A failed fetch leaves _res null: only the title is drawn, and the snackbar says why.
            if (_res == null)
            {
                return;
            }

            builder.OpenComponent<MudGrid>(6);
            // At md and above the image card (3 columns) and the profile card (9 columns) add up
            // to 12 and share one row under the full-width state card. At sm the same happens with
            // 4 + 8. At xs every card takes its own full row.
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(grid =>
            {
                AddItem(grid, 0, 12, 12, 12, item => AddCard(item, 0,
                    header => AddText(header, 0, "가입상태", Typo.body2),
                    BuildStateContent, "pa-46", "padding:26px!important"));
                AddItem(grid, 1, 12, 4, 3, item => AddCard(item, 0,
                    header => AddText(header, 0, "사진"),
                    BuildImagesContent));
                AddItem(grid, 2, 12, 8, 9, item => AddCard(item, 0,
                    header => AddText(header, 0, _localizer["Public Profile"]),
                    BuildProfileContent));
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The select is bound to PartnerStateText and offers three fixed option strings. Choosing
        /// one only changes _res; nothing reaches the server until the save button calls
        /// SetPartnerState.
        /// </summary>
        private void BuildStateContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudGrid>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudSelect<string>>(0);
                grid.AddAttribute(1, "Label", "가입상태");
                grid.AddAttribute(2, "AnchorOrigin", Origin.BottomCenter);
                grid.AddAttribute(3, "Value", _res.PartnerStateText);
                grid.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _res.PartnerStateText = value));
                grid.AddAttribute(5, "ChildContent", (RenderFragment)(select =>
                {
                    AddSelectItem(select, 0, "상세정보입력대기");
                    AddSelectItem(select, 1, "가입승인대기");
                    AddSelectItem(select, 2, "가입승인");
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudSpacer>(6);
                grid.CloseComponent();

                AddSaveButton(grid, 7, SetPartnerState);
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Shows the profile photo and the ID photo one above the other. When a URL is null or
        /// empty, the given Korean message is shown in its place.
        /// </summary>
        private void BuildImagesContent(RenderTreeBuilder builder)
        {
            AddText(builder, 0, "Profile Image", align: Align.Center);
            AddImage(builder, 1, _res.pp_img, "프로필 사진 없음");
            AddText(builder, 2, "ID Image", align: Align.Center);
            AddImage(builder, 3, _res.id_img, "신분증 사진 없음");
        }

        /// <summary>
        /// Items pass null for sm, so each field is a full row up to md and half a row from md
        /// upward. The four text fields write back into _res, while regdt and email_address are
        /// only displayed through AddField. The final full-width row holds the profile save button.
        /// </summary>
        private void BuildProfileContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudGrid>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
            {
                AddItem(grid, 0, 12, null, 6, item => AddTextField(item, 0, "이름", _res.first_name, value => _res.first_name = value));
                AddItem(grid, 1, 12, null, 6, item => AddTextField(item, 0, "전화번호", _res.mobile_phone, value => _res.mobile_phone = value));
                AddItem(grid, 2, 12, null, 6, item => AddField(item, 0, "가일일자", _res.regdt));
                AddItem(grid, 3, 12, null, 6, item => AddField(item, 0, "이메일", _res.email_address));
                AddItem(grid, 4, 12, null, 6, item => AddTextField(item, 0, "주소", _res.address, value => _res.address = value));
                AddItem(grid, 5, 12, null, 6, item => AddTextField(item, 0, "활동지역", _res.address2, value => _res.address2 = value));
                AddItem(grid, 6, 12, null, 6, BuildAgreements);
                AddItem(grid, 7, 12, null, 6, item => AddTextField(item, 0, "메모", _res.memo, value => _res.memo = value));
                AddItem(grid, 8, 12, null, 12, item => AddSaveButton(item, 0, UpdatePartnerInfo));
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Seven checkboxes, each read from and bound to one agree field through
        /// YesNoToBoolConverter. They are all read-only, so the user cannot toggle them, and
        /// UpdatePartnerInfo does not send them.
        /// </summary>
        private void BuildAgreements(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            AddCheckBox(builder, 1, "서비스이용", _res.agree1, value => _res.agree1 = value);
            AddCheckBox(builder, 2, "식별정보수집", _res.agree2, value => _res.agree2 = value);
            AddCheckBox(builder, 3, "위치기반이용", _res.agree3, value => _res.agree3 = value);
            AddCheckBox(builder, 4, "개인정보", _res.agree4, value => _res.agree4 = value);
            AddCheckBox(builder, 5, "제3자제공", _res.agree5, value => _res.agree5 = value);
            AddCheckBox(builder, 6, "보험특약", _res.agree6, value => _res.agree6 = value);
            AddCheckBox(builder, 7, "마케팅정보", _res.agree7, value => _res.agree7 = value);
            builder.CloseElement();
        }

        /// <summary>
        /// The region scopes the inner sequence numbers, so several items in one grid can all use 0
        /// to 4 inside without clashing. The sm attribute is left out when it is null, so MudItem's
        /// own default applies. For example, (12, null, 6) sets only xs=12 and md=6.
        /// </summary>
        private static void AddItem(RenderTreeBuilder builder, int sequence, int xs, int? sm, int md, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudItem>(0);
            builder.AddAttribute(1, "xs", xs);
            if (sm.HasValue)
            {
                builder.AddAttribute(2, "sm", sm.Value);
            }
            builder.AddAttribute(3, "md", md);
            builder.AddAttribute(4, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds a card with elevation 25 whose header and body come from the given fragments.
        /// Class and Style are added only when they are not null, and in this code only the state
        /// card passes them.
        /// </summary>
        private static void AddCard(RenderTreeBuilder builder, int sequence, RenderFragment header, RenderFragment content, string? contentClass = null, string? contentStyle = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudCard>(0);
            builder.AddAttribute(1, "Elevation", 25);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardHeader>(0);
                card.AddAttribute(1, "CardHeaderContent", header);
                card.CloseComponent();

                card.OpenComponent<MudCardContent>(2);
                if (contentClass != null)
                {
                    card.AddAttribute(3, "Class", contentClass);
                }
                if (contentStyle != null)
                {
                    card.AddAttribute(4, "Style", contentStyle);
                }
                card.AddAttribute(5, "ChildContent", content);
                card.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Typo, Align and Color are added only when given, so MudText keeps its own defaults for
        /// any that are omitted. The text itself is passed as child content.
        /// </summary>
        private static void AddText(RenderTreeBuilder builder, int sequence, string text, Typo? typo = null, Align? align = null, Color? color = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudText>(0);
            if (typo.HasValue)
            {
                builder.AddAttribute(1, "Typo", typo.Value);
            }
            if (align.HasValue)
            {
                builder.AddAttribute(2, "Align", align.Value);
            }
            if (color.HasValue)
            {
                builder.AddAttribute(3, "Color", color.Value);
            }
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// With a non-empty URL, the image fills the width and is wrapped in a link that opens the
        /// same URL in a new tab. Otherwise the missing text appears centred in the error colour.
        /// The two branches use different sequence numbers, so switching between them gives the
        /// diff distinct frames.
        /// </summary>
        private static void AddImage(RenderTreeBuilder builder, int sequence, string? url, string missingText)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex justify-center mb-4");
            if (!string.IsNullOrEmpty(url))
            {
                builder.OpenElement(2, "a");
                builder.AddAttribute(3, "href", url);
                builder.AddAttribute(4, "target", "_blank");
                builder.OpenElement(5, "img");
                builder.AddAttribute(6, "src", url);
                builder.AddAttribute(7, "style", "width:100%; object-fit:cover");
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                AddText(builder, 8, missingText, Typo.subtitle1, Align.Center, Color.Error);
            }
            builder.CloseElement();
            builder.CloseRegion();
        }

        private static void AddSelectItem(RenderTreeBuilder builder, int sequence, string value)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudSelectItem<string>>(0);
            builder.AddAttribute(1, "Value", value);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Displays a value read-only inside a MudField with a text variant. The value is added as
        /// object content, so non-string values such as regdt appear as their text form.
        /// </summary>
        private static void AddField(RenderTreeBuilder builder, int sequence, string label, object? value)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudField>(0);
            builder.AddAttribute(1, "Label", label);
            builder.AddAttribute(2, "Variant", Variant.Text);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(0, value)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Supplying Value together with a ValueChanged callback lets the field push each change
        /// into the setter, which writes into _res. The field is editable because ReadOnly is
        /// explicitly false.
        /// </summary>
        private void AddTextField(RenderTreeBuilder builder, int sequence, string label, string? value, Action<string> setValue)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTextField<string>>(0);
            builder.AddAttribute(1, "Label", label);
            builder.AddAttribute(2, "ReadOnly", false);
            builder.AddAttribute(3, "Value", value);
            builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create(this, setValue));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// The string value goes through YesNoToBoolConverter. The ValueChanged setter is wired up,
        /// but with ReadOnly set to true the user cannot change the box.
        /// </summary>
        private void AddCheckBox(RenderTreeBuilder builder, int sequence, string label, string? value, Action<string> setValue)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudCheckBox<string>>(0);
            builder.AddAttribute(1, "Label", label);
            builder.AddAttribute(2, "Converter", YesNoToBoolConverter);
            builder.AddAttribute(3, "ReadOnly", true);
            builder.AddAttribute(4, "Value", value);
            builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create(this, setValue));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// The async handler is wrapped in an EventCallback, so Blazor awaits it and renders again
        /// when it finishes, which shows the refetched data or the unchanged form. The label is
        /// looked up through the localizer on each render.
        /// </summary>
        private void AddSaveButton(RenderTreeBuilder builder, int sequence, Func<Task> onClick)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudButton>(0);
            builder.AddAttribute(1, "Variant", Variant.Filled);
            builder.AddAttribute(2, "Color", Color.Primary);
            builder.AddAttribute(3, "Class", "ml-auto align-self-end mt-6");
            builder.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(5, "ButtonType", ButtonType.Submit);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(content => content.AddContent(0, _localizer["Save Changes"].Value)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        [Inject] private IStringLocalizer<PartnerProfile> _localizer { get; set; } = default!;
        [Inject] private IKakaoMapManager _kakaoMapManager { get; set; } = default!;
        [Inject] private IDortevexPrintingManager _dortevexPrintingManager { get; set; } = default!;
        [Inject] private IDortevexPolicyManager _dortevexPolicyManager { get; set; } = default!;
        [Inject] private IDortevexSettlementManager _dortevexSettlementManager { get; set; } = default!;
        [Inject] private IDortevexOrderManager _dortevexOrderManager { get; set; } = default!;
        /// <summary>
        /// Provides the three server calls this page makes: GetAsync, UpdateRiderStateAsync and
        /// UpdatePartnerInfo.
        /// </summary>
        [Inject] private IDortevexPartnerManager _dortevexPartnerManager { get; set; } = default!;
        [Inject] private IDortevexUserManager _dortevexUserManager { get; set; } = default!;
        [Inject] private IJSRuntime _jsRuntime { get; set; } = default!;
        [Inject] private ILocalStorageService _localStorage { get; set; } = default!;
        [Inject] private IUserManager _userManager { get; set; } = default!;
        [Inject] private ClientPreferenceManager _clientPreferenceManager { get; set; } = default!;
        [Inject] private IHttpInterceptorManager _interceptor { get; set; } = default!;
        [Inject] private HttpClient _httpClient { get; set; } = default!;
        [Inject] private IDialogService _dialogService { get; set; } = default!;
        /// <summary>
        /// Reports the outcome of every fetch and save, both successes and errors.
        /// </summary>
        [Inject] private ISnackbar _snackBar { get; set; } = default!;
        [Inject] private IAuthorizationService _authorizationService { get; set; } = default!;
        [Inject] private BlazorHeroStateProvider _stateProvider { get; set; } = default!;
        [Inject] private NavigationManager _navigationManager { get; set; } = default!;
        [Inject] private IAccountManager _accountManager { get; set; } = default!;
        [Inject] private IAuthenticationManager _authenticationManager { get; set; } = default!;
    }
}
