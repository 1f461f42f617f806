/*
 * Shows and edits the profile of one user, whose key comes from the route Id. On initialization
 * the component fetches the record through the user manager, copies the first name and email into
 * its header, and only then marks itself loaded. The render tree is built by hand: a spinner while
 * loading, nothing under the header if the fetch failed, and otherwise a card of fields. Editable
 * fields write straight into the loaded response object. The save button sends selected members of
 * that same object, so edits stay local until saved.
 */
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
using admin_web.Client.Infrastructure.Managers.UrbanDelivery.Policies;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Printing;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Settlement;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Users;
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
using System.Net.Http;
using System.Threading.Tasks;

namespace admin_web.Client.Pages.DortevexUsers
{
    [Route("/dortevex_users/{Id}")]
    [Authorize]
    public class UserProfile : ComponentBase
    {
        /// <summary>
        /// Holds the fetched user, and is null until a fetch succeeds. The text fields change its
        /// members in place, so it always holds the latest unsaved edits.
        /// </summary>
        private DortevexUserResponse _res;
        private bool _loaded;

        /// <summary>
        /// Maps a nullable bool to "Y" or "N", with null shown as "N". The reverse maps only the
        /// exact text "Y" to true, and any other text, including "y", to false.
        /// </summary>
        private BoolConverter<string> YesNoToBoolConverter = new()
        {
            GetFunc = value => value ?? false ? "Y" : "N",
            SetFunc = text => text == "Y"
        };
        [Inject] private IStringLocalizer<UserProfile> _localizer { get; set; }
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
        /// The route segment, which is passed unchanged to the user manager as the lookup key.
        /// </summary>
        [Parameter] public string Id { get; set; }
        /// <summary>
        /// Title and Description are parameters, but a successful fetch overwrites both: Title
        /// becomes the first name plus a fixed suffix, and Description becomes the email address.
        /// </summary>
        [Parameter] public string Title { get; set; }
        [Parameter] public string Description { get; set; }

        protected override async Task OnInitializedAsync()
        {
            await GetUserProfileAsync();
            // This is set after the fetch whether or not it succeeded, so the spinner always gives
            // way to the profile layout, or to the header alone when the fetch failed.
            _loaded = true;
        }

        private async Task GetUserProfileAsync()
        {
            // On failure every message from the response is shown as its own error snackbar, and
            // _res stays null.
            var response = await _dortevexUserManager.GetAsync(Id);
            if (response.Succeeded)
            {
                _res = response.Data;
                Title = _res.first_name + " 프로필";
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
        /// Sends only six members of _res: the key plus the five editable fields. The registration
        /// date and email are shown read-only and are not sent. A failed save keeps the edits in
        /// _res, so a later click sends them again.
        /// </summary>
        private async Task UpdateUserInfo()
        {
            // Success is judged from the response's success flag, which is a different member from
            // the Succeeded flag checked when loading.
            var response = await _dortevexUserManager.UpdateUserInfo(
                new 
                {
                    user_idx = _res.user_idx,
                    first_name = _res.first_name,
                    address = _res.address,
                    address2 = _res.address2,
                    mobile_phone = _res.mobile_phone,
                    memo = _res.memo
                });
            
            if (response.success)
            {
                _snackBar.Add("업데이트 성공", Severity.Success);
            }
            else
            {
                _snackBar.Add("업데이트 실패", Severity.Error);
            }
        }

        /// <summary>
        /// Sequence numbers are fixed constants so Blazor's diffing can match frames between
        /// renders. Within this builder the spinner uses 3–5 and the grid 6–7, so the two branches
        /// never share a number. Each nested RenderFragment starts its own numbering at 0.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<HeroTitle>(0);
            builder.AddAttribute(1, "Title", Title);
            builder.AddAttribute(2, "Description", Description);
            builder.CloseComponent();
            // OnInitializedAsync awaits the fetch, and the framework renders once before that
            // await completes, so this branch is what shows during the fetch.
            if (!_loaded)
            {
                builder.OpenComponent<MudProgressCircular>(3);
                builder.AddAttribute(4, "Color", Color.Primary);
                builder.AddAttribute(5, "Indeterminate", true);
                builder.CloseComponent();
                return;
            }
            // A failed fetch leaves _res null: only the header is drawn, and the snackbar says why.
            if (_res == null)
            {
                return;
            }
            builder.OpenComponent<MudGrid>(6);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(0);
                grid.AddAttribute(1, "xs", 12);
                grid.AddAttribute(2, "sm", 8);
                grid.AddAttribute(3, "md", 9);
                grid.AddAttribute(4, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudCard>(0);
                    item.AddAttribute(1, "Elevation", 25);
                    item.AddAttribute(2, "ChildContent", (RenderFragment)(card =>
                    {
                        // The header takes sequences 0–1 and the content 2–3 because both
                        // components are siblings in the same card builder.
                        card.OpenComponent<MudCardHeader>(0);
                        card.AddAttribute(1, "CardHeaderContent", (RenderFragment)(header =>
                        {
                            header.OpenComponent<MudText>(0);
                            header.AddAttribute(1, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Profile")));
                            header.CloseComponent();
                        }));
                        card.CloseComponent();
                        card.OpenComponent<MudCardContent>(2);
                        // The method group is cast to RenderFragment, whose signature it matches,
                        // so the field list is drawn within the card content.
                        card.AddAttribute(3, "ChildContent", (RenderFragment)BuildProfileFields);
                        card.CloseComponent();
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Each field goes through a helper that opens its own region. Because of that, the
        /// sequence passed here (0–7) only has to be unique among these siblings.
        /// </summary>
        private void BuildProfileFields(RenderTreeBuilder content)
        {
            content.OpenComponent<MudGrid>(0);
            content.AddAttribute(1, "ChildContent", (RenderFragment)(fields =>
            {
                AddTextField(fields, 0, "이름", _res.first_name, value => _res.first_name = value);
                AddTextField(fields, 1, "전화번호", _res.mobile_phone, value => _res.mobile_phone = value);
                AddDisplayField(fields, 2, "가일일자", _res.regdt);
                AddDisplayField(fields, 3, "이메일", _res.email_address);
                AddTextField(fields, 4, "주소", _res.address, value => _res.address = value);
                AddTextField(fields, 5, "상세주소", _res.address2, value => _res.address2 = value);
                AddTextField(fields, 6, "메모", _res.memo, value => _res.memo = value);
                // The save button takes the last grid cell. Clicking it runs UpdateUserInfo
                // through an EventCallback bound to this component, which re-renders after the
                // save finishes.
                AddItem(fields, 7, action =>
                {
                    action.OpenComponent<MudButton>(0);
                    action.AddAttribute(1, "Variant", Variant.Filled);
                    action.AddAttribute(2, "Color", Color.Primary);
                    action.AddAttribute(3, "Class", "ml-auto align-self-end mt-6");
                    action.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateUserInfo));
                    action.AddAttribute(5, "ButtonType", ButtonType.Submit);
                    action.AddAttribute(6, "ChildContent", (RenderFragment)(text => text.AddContent(0, _localizer["Save Changes"])));
                    action.CloseComponent();
                });
            }));
            content.CloseComponent();
        }

        /// <summary>
        /// OpenRegion gives the inner frames a fresh sequence space. Every helper can then number
        /// its MudItem and attributes from 0 without clashing with other calls in the same builder.
        /// The cell spans full width on extra-small screens and half width from medium up.
        /// </summary>
        private static void AddItem(RenderTreeBuilder builder, int sequence, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudItem>(0);
            builder.AddAttribute(1, "xs", 12);
            builder.AddAttribute(2, "md", 6);
            builder.AddAttribute(3, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// The value is captured when the field is rendered. Typing calls setValue, which writes
        /// into _res. Because the callback's receiver is this component, it then re-renders and
        /// passes the new value back in.
        /// </summary>
        private void AddTextField(RenderTreeBuilder builder, int sequence, string label, string value, Action<string> setValue)
        {
            AddItem(builder, sequence, field =>
            {
                field.OpenComponent<MudTextField<string>>(0);
                field.AddAttribute(1, "Label", label);
                // ReadOnly is set to false explicitly, and each field created here can be edited.
                field.AddAttribute(2, "ReadOnly", false);
                field.AddAttribute(3, "Value", value);
                field.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
                field.CloseComponent();
            });
        }

        /// <summary>
        /// The value is taken as object and rendered through AddContent, which writes its text
        /// form. For example, the registration date appears in its default string format.
        /// </summary>
        private static void AddDisplayField(RenderTreeBuilder builder, int sequence, string label, object value)
        {
            AddItem(builder, sequence, field =>
            {
                field.OpenComponent<MudField>(0);
                field.AddAttribute(1, "Label", label);
                field.AddAttribute(2, "Variant", Variant.Text);
                field.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, value)));
                field.CloseComponent();
            });
        }
    }
}
