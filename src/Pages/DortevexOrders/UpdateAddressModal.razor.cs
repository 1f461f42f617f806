/*
 * Renders a MudBlazor dialog, built by hand with RenderTreeBuilder, that edits the pickup and
 * delivery fields of a DortevexAddressRequest and sends it through the order manager.
 * BuildRenderTree wraps everything in an EditForm and captures its FluentValidationValidator into
 * a field. BuildTitle, BuildContent and BuildActions fill the dialog's three slots. Each text
 * field writes straight back into AddressModel, and the Update button's enabled state is
 * recomputed from the validator on every render. Submitting validates the form, then calls
 * SubmitAsync, which closes the dialog on success and keeps it open when the server reports a
 * failure.
 */
using admin_web.Application.Requests.Urbandelivery;
using admin_web.Client.Infrastructure.Managers.Identity.Account;
using admin_web.Client.Infrastructure.Managers.Identity.Authentication;
using admin_web.Client.Infrastructure.Managers.Identity.Users;
using admin_web.Client.Infrastructure.Managers.Interceptors;
using admin_web.Client.Infrastructure.Managers.Preferences;
using admin_web.Client.Infrastructure.Managers.UrbanDelivery.Policies;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Maps;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Orders;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Partners;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Printing;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Settlement;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Users;
using Blazored.FluentValidation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace admin_web.Client.Pages.DortevexOrders
{
    [Authorize]
    public class UpdateAddressModal : ComponentBase
    {
        /// <summary>
        /// SVG path markup handed to MudIcon as its Icon value in the dialog title.
        /// </summary>
        private const string VerifiedUserIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 1L3 5v6c0 5.55 3.84 10.74 9 12 5.16-1.26 9-6.45 9-12V5l-9-4zm-2 16l-4-4 1.41-1.41L10 14.17l6.59-6.59L18 9l-8 8z\"/>";

        [Inject] private IKakaoMapManager _kakaoMapManager { get; set; }
        [Inject] private IDortevexPrintingManager _dortevexPrintingManager { get; set; }
        [Inject] private IDortevexPolicyManager _dortevexPolicyManager { get; set; }
        [Inject] private IDortevexSettlementManager _dortevexSettlementManager { get; set; }
        [Inject] private IDortevexOrderManager _dortevexOrderManager { get; set; }
        [Inject] private IDortevexPartnerManager _dortevexPartnerManager { get; set; }
        [Inject] private IDortevexUserManager _dortevexUserManager { get; set; }
        [Inject] private IJSRuntime _jsRuntime { get; set; }
        [Inject] private Blazored.LocalStorage.ILocalStorageService _localStorage { get; set; }
        [Inject] private IUserManager _userManager { get; set; }
        [Inject] private ClientPreferenceManager _clientPreferenceManager { get; set; }
        [Inject] private IHttpInterceptorManager _interceptor { get; set; }
        [Inject] private System.Net.Http.HttpClient _httpClient { get; set; }
        [Inject] private IDialogService _dialogService { get; set; }
        [Inject] private ISnackbar _snackBar { get; set; }
        [Inject] private IAuthorizationService _authorizationService { get; set; }
        [Inject] private Infrastructure.Authentication.BlazorHeroStateProvider _stateProvider { get; set; }
        [Inject] private NavigationManager _navigationManager { get; set; }
        [Inject] private IAccountManager _accountManager { get; set; }
        [Inject] private IAuthenticationManager _authenticationManager { get; set; }
        /// <summary>
        /// Assigned by the component reference capture in BuildRenderTree rather than by injection;
        /// Validated depends on it.
        /// </summary>
        private FluentValidationValidator _fluentValidationValidator;
        /// <summary>
        /// Runs every rule set of the validator, not only the default one. BuildActions reads this
        /// on each render to enable or disable the Update button.
        /// </summary>
        private bool Validated => _fluentValidationValidator.Validate(options => options.IncludeAllRuleSets());

        /// <summary>
        /// Supplied by the enclosing MudBlazor dialog host. Calling Close or Cancel on it ends the
        /// dialog and hands the result back to whatever opened it.
        /// </summary>
        [CascadingParameter] MudDialogInstance MudDialog { get; set; }

        /// <summary>
        /// The text fields edit this model in place. BuildContent dereferences Pickup and Delivery
        /// directly, so a caller must pass a model with both set.
        /// </summary>
        [Parameter] public DortevexAddressRequest AddressModel { get; set; } = new DortevexAddressRequest();

        /// <summary>
        /// Ends the dialog with a cancelled result and sends no request.
        /// </summary>
        private void Cancel()
        {
            MudDialog.Cancel();
        }

        /// <summary>
        /// Reached only through OnValidSubmit, so the form has already passed validation. If the
        /// response has Succeeded set, its messages show as successes and the dialog closes.
        /// Otherwise they show as errors and the dialog stays open, so the user can correct the
        /// fields and submit again.
        /// </summary>
        private async Task SubmitAsync()
        {
            try
            {
                var response = await _dortevexOrderManager.UpdateAddressAsync(AddressModel);
                if (response.Succeeded)
                {
                    foreach (var message in response.Messages) _snackBar.Add(message, Severity.Success);
                    MudDialog.Close();
                }
                else
                {
                    foreach (var message in response.Messages)
                    {
                        _snackBar.Add(message, Severity.Error);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions, such as network or deserialization failures, are reported and the
                // dialog closes as cancelled, so the caller does not take the update as saved.
                // This differs from a server-side failure, which keeps it open.
                _snackBar.Add(ex.Message, Severity.Error);
                MudDialog.Cancel();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<EditForm>(0);
            builder.AddAttribute(1, "Model", AddressModel);
            builder.AddAttribute(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SubmitAsync));
            // The EditForm passes its EditContext in as context. This fragment does not use it and
            // relies on the captured validator instead.
            builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
            {
                formBuilder.OpenComponent<FluentValidationValidator>(4);
                // Keeps the rendered validator instance so that Validated can call it directly.
                formBuilder.AddComponentReferenceCapture(5, value => _fluentValidationValidator = (FluentValidationValidator)value);
                formBuilder.CloseComponent();

                formBuilder.OpenComponent<MudBlazor.MudDialog>(7);
                formBuilder.AddAttribute(8, "TitleContent", (RenderFragment)BuildTitle);
                // The sequence numbers are fixed literals so the renderer can diff frames between
                // renders. The values 8, 16 and 81 leave gaps that match the ranges used inside
                // BuildTitle (9 to 15), BuildContent (17 to 80) and BuildActions (82 onward).
                formBuilder.AddAttribute(16, "DialogContent", (RenderFragment)BuildContent);
                formBuilder.AddAttribute(81, "DialogActions", (RenderFragment)BuildActions);
                formBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildTitle(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudText>(9);
            builder.AddAttribute(10, "Typo", Typo.h6);
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(textBuilder =>
            {
                textBuilder.OpenComponent<MudIcon>(12);
                textBuilder.AddAttribute(13, "Icon", VerifiedUserIcon);
                textBuilder.AddAttribute(14, "Class", "mr-3 mb-n1");
                textBuilder.CloseComponent();
                textBuilder.AddMarkupContent(15, "주소변경");
            }));
            builder.CloseComponent();
        }

        private void BuildContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudText>(17);
            builder.AddAttribute(18, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddMarkupContent(19, "<b>Pickup</b>")));
            builder.CloseComponent();

            // Each field uses six sequence numbers, starting at the given one, and leaves a gap of
            // one. Starting at 21, this field uses 21 to 26 and the next field starts at 28, so
            // the last Delivery field uses 75 to 80.
            AddTextField(builder, 21, "이름", () => AddressModel.Pickup.Name, AddressModel.Pickup.Name, value => AddressModel.Pickup.Name = value);
            AddTextField(builder, 28, "전화번호", () => AddressModel.Pickup.Phone, AddressModel.Pickup.Phone, value => AddressModel.Pickup.Phone = value);
            AddTextField(builder, 35, "주소", () => AddressModel.Pickup.Address, AddressModel.Pickup.Address, value => AddressModel.Pickup.Address = value);
            AddTextField(builder, 42, "상세주소", () => AddressModel.Pickup.Address2, AddressModel.Pickup.Address2, value => AddressModel.Pickup.Address2 = value);

            builder.OpenComponent<MudText>(49);
            builder.AddAttribute(50, "Class", "mt-5");
            builder.AddAttribute(51, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddMarkupContent(52, "<b>Delivery</b>")));
            builder.CloseComponent();

            AddTextField(builder, 54, "이름", () => AddressModel.Delivery.Name, AddressModel.Delivery.Name, value => AddressModel.Delivery.Name = value);
            AddTextField(builder, 61, "전화번호", () => AddressModel.Delivery.Phone, AddressModel.Delivery.Phone, value => AddressModel.Delivery.Phone = value);
            AddTextField(builder, 68, "주소", () => AddressModel.Delivery.Address, AddressModel.Delivery.Address, value => AddressModel.Delivery.Address = value);
            AddTextField(builder, 75, "상세주소", () => AddressModel.Delivery.Address2, AddressModel.Delivery.Address2, value => AddressModel.Delivery.Address2 = value);
        }

        /// <summary>
        /// Adds one MudTextField bound to a single string on AddressModel. The expression
        /// identifies the field for validation, value is the text to show now, and setValue writes
        /// the user's edits back into the model.
        /// </summary>
        private void AddTextField(RenderTreeBuilder builder, int sequence, string label, Expression<Func<string>> field, string value, Action<string> setValue)
        {
            builder.OpenComponent<MudTextField<string>>(sequence);
            // With Immediate set, ValueChanged fires on each keystroke instead of on blur. The
            // model updates at once, and the re-render recomputes Validated for the Update button.
            builder.AddAttribute(sequence + 1, "Immediate", true);
            // The expression tells the field which model member it represents, so validation
            // messages for that member appear under it.
            builder.AddAttribute(sequence + 2, "For", field);
            builder.AddAttribute(sequence + 3, "Label", label);
            // This is read when the content is built; later edits reach the model only through the
            // ValueChanged callback below.
            builder.AddAttribute(sequence + 4, "Value", value);
            // Creating the callback with this as the receiver makes the component re-render after
            // each change.
            builder.AddAttribute(sequence + 5, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.CloseComponent();
        }

        private void BuildActions(RenderTreeBuilder builder)
        {
            // The Cancel button is an ordinary click button, so pressing it never triggers form
            // validation or SubmitAsync.
            builder.OpenComponent<MudButton>(82);
            builder.AddAttribute(83, "Variant", Variant.Filled);
            builder.AddAttribute(84, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddAttribute(85, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(86, "Cancel")));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(88);
            builder.AddAttribute(89, "Variant", Variant.Filled);
            // A submit button inside the EditForm starts form validation. When validation passes,
            // OnValidSubmit runs SubmitAsync.
            builder.AddAttribute(90, "ButtonType", ButtonType.Submit);
            // This value is computed once per render of the actions. Because each keystroke
            // re-renders the form, the button enables or disables as the fields change.
            builder.AddAttribute(91, "Disabled", !Validated);
            builder.AddAttribute(92, "Color", Color.Success);
            builder.AddAttribute(93, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(94, "Update")));
            builder.CloseComponent();
        }
    }
}
