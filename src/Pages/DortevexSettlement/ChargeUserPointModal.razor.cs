/*
 * A MudBlazor dialog that builds its form in code rather than markup. The form shows the passed-in
 * name and contact value as read-only fields and binds the amount and memo fields straight onto
 * the request object. On a valid submit, the request goes to the settlement manager's
 * ChargeUserPoint. Success closes the dialog; a failed result or an exception shows an error
 * snackbar and leaves the dialog open. A FluentValidationValidator reference, captured while
 * rendering, feeds Validated, which enables or disables the submit button.
 */
#nullable enable
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using admin_web.Application.Requests.Urbandelivery;
using admin_web.Client.Infrastructure.Managers.Identity.Account;
using admin_web.Client.Infrastructure.Managers.Identity.Authentication;
using admin_web.Client.Infrastructure.Managers.Identity.Users;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Maps;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Orders;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Partners;
using admin_web.Client.Infrastructure.Managers.UrbanDelivery.Policies;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Printing;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Settlement;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Users;
using System;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using admin_web.Client.Infrastructure.Authentication;
using admin_web.Client.Infrastructure.Managers.Interceptors;
using admin_web.Client.Infrastructure.Managers.Preferences;
using Microsoft.AspNetCore.Authorization;
using Blazored.FluentValidation;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

namespace admin_web.Client.Pages.DortevexSettlement
{
    [Authorize]
    public class ChargeUserPointModal : ComponentBase
    {

        [Inject] IKakaoMapManager _kakaoMapManager { get; set; } = null!;
        [Inject] IDortevexPrintingManager _dortevexPrintingManager { get; set; } = null!;
        [Inject] IDortevexPolicyManager _dortevexPolicyManager { get; set; } = null!;
        [Inject] IDortevexSettlementManager _dortevexSettlementManager { get; set; } = null!;
        [Inject] IDortevexOrderManager _dortevexOrderManager { get; set; } = null!;
        [Inject] IDortevexPartnerManager _dortevexPartnerManager { get; set; } = null!;
        [Inject] IDortevexUserManager _dortevexUserManager { get; set; } = null!;
        [Inject] IJSRuntime _jsRuntime { get; set; } = null!;
        [Inject] ILocalStorageService _localStorage { get; set; } = null!;
        [Inject] IUserManager _userManager { get; set; } = null!;
        [Inject] ClientPreferenceManager _clientPreferenceManager { get; set; } = null!;
        [Inject] IHttpInterceptorManager _interceptor { get; set; } = null!;
        [Inject] HttpClient _httpClient { get; set; } = null!;
        [Inject] IDialogService _dialogService { get; set; } = null!;
        [Inject] ISnackbar _snackBar { get; set; } = null!;
        [Inject] IAuthorizationService _authorizationService { get; set; } = null!;
        [Inject] BlazorHeroStateProvider _stateProvider { get; set; } = null!;
        [Inject] Microsoft.AspNetCore.Components.NavigationManager _navigationManager { get; set; } = null!;
        [Inject] IAccountManager _accountManager { get; set; } = null!;
        [Inject] IAuthenticationManager _authenticationManager { get; set; } = null!;



        /// <summary>
        /// Cascaded by the dialog host, so Cancel and Close only work when this component is opened
        /// through the dialog service.
        /// </summary>
        [CascadingParameter] private MudDialogInstance MudDialog { get; set; } = null!;
        /// <summary>
        /// This one object is both the form model and the payload sent to the server, and the
        /// amount and memo fields write into it directly, so a caller-supplied instance is changed
        /// in place.
        /// </summary>
        [Parameter] public DortevexChargerUserPointRequest ChargeUserPointRequest { get; set; } = new DortevexChargerUserPointRequest();
        [Parameter] public string Name { get; set; } = "";
        [Parameter] public string Mail { get; set; } = "";

        /// <summary>
        /// Set by the component reference capture inside BuildRenderTree, so it stays null until
        /// the form has rendered.
        /// </summary>
        FluentValidationValidator _fluentValidationValidator=null!;
        /// <summary>
        /// Runs validation across all rule sets on every read, and BuildRenderTree reads it each
        /// time the dialog actions render.
        /// </summary>
        bool Validated => this._fluentValidationValidator.Validate(options => { options.IncludeAllRuleSets(); });

        private void Cancel() => MudDialog.Cancel();

        /// <summary>
        /// Wired only to OnValidSubmit, so it runs only after the EditForm's own validation has
        /// passed.
        /// </summary>
        private async Task SubmitAsync()
        {
            try
            {
                var result = await this._dortevexSettlementManager.ChargeUserPoint(ChargeUserPointRequest);
                
                if (result.success)
                {
                    _snackBar.Add($"충전성공", Severity.Success);
                    // Closes without a data payload; the caller sees only a non-cancelled result.
                    MudDialog.Close();
                }
                else
                {                  
                    _snackBar.Add($"충전실패", Severity.Error);
                }
            }
            catch (Exception ex)
            {
                // The exception message goes straight to the user, and the dialog stays open so
                // the charge can be retried.
                _snackBar.Add(ex.Message, Severity.Error);
            }
        }

        /// <summary>
        /// Sequence numbers are fixed literals. AddTextField uses sequence through sequence+6,
        /// which is why the field calls start 8 apart (9, 17, 25, 33). Any new field needs its own
        /// unused range of eight so numbers do not collide.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<EditForm>(0);
            builder.AddAttribute(1, "Model", ChargeUserPointRequest);
            builder.AddAttribute(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SubmitAsync));
            builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
            {
                formBuilder.OpenComponent<FluentValidationValidator>(4);
                formBuilder.AddComponentReferenceCapture(5, value => _fluentValidationValidator = (FluentValidationValidator)value);
                formBuilder.CloseComponent();

                formBuilder.OpenComponent<MudBlazor.MudDialog>(7);
                formBuilder.AddAttribute(8, "DialogContent", (RenderFragment)(contentBuilder =>
                {
                    // Name and Mail are read-only display values; their setters update only this
                    // component's parameters, never the request that gets submitted.
                    AddTextField(contentBuilder, 9, () => Name, "이름", true, Name, value => Name = value);
                    AddTextField(contentBuilder, 17, () => Mail, "전화번호", true, Mail, value => Mail = value);
                    // T is inferred from the property type, so the text field converts input to
                    // and from the Amount type itself.
                    AddTextField(contentBuilder, 25, () => ChargeUserPointRequest.Amount, "충전금액", false, ChargeUserPointRequest.Amount, value => ChargeUserPointRequest.Amount = value);
                    AddTextField(contentBuilder, 33, () => ChargeUserPointRequest.Memo, "메모", false, ChargeUserPointRequest.Memo, value => ChargeUserPointRequest.Memo = value);
                }));
                formBuilder.AddAttribute(41, "DialogActions", (RenderFragment)(actionsBuilder =>
                {
                    actionsBuilder.OpenComponent<MudButton>(42);
                    actionsBuilder.AddAttribute(43, "Variant", Variant.Filled);
                    actionsBuilder.AddAttribute(44, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                    actionsBuilder.AddAttribute(45, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(46, "Cancel")));
                    actionsBuilder.CloseComponent();

                    actionsBuilder.OpenComponent<MudButton>(47);
                    actionsBuilder.AddAttribute(48, "Variant", Variant.Filled);
                    // As a submit button it triggers the EditForm, which validates the model and
                    // then calls SubmitAsync through OnValidSubmit.
                    actionsBuilder.AddAttribute(49, "ButtonType", ButtonType.Submit);
                    // Re-evaluated on each render of the actions, so the button follows the
                    // current state of the validator.
                    actionsBuilder.AddAttribute(50, "Disabled", !Validated);
                    actionsBuilder.AddAttribute(51, "Color", Color.Success);
                    actionsBuilder.AddAttribute(52, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(53, "Chrage")));
                    actionsBuilder.CloseComponent();
                }));
                formBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Adds one two-way bound MudTextField. For lets the field show the validation messages
        /// tied to that model member, and Immediate pushes each keystroke back through setValue
        /// rather than waiting for blur.
        /// </summary>
        private void AddTextField<T>(RenderTreeBuilder builder, int sequence, Expression<Func<T>> field, string label, bool readOnly, T value, Action<T> setValue)
        {
            builder.OpenComponent<MudTextField<T>>(sequence);
            builder.AddAttribute(sequence + 1, "Immediate", true);
            builder.AddAttribute(sequence + 2, "For", field);
            builder.AddAttribute(sequence + 3, "Label", label);
            if (readOnly)
            {
                // When readOnly is false, sequence+4 is skipped; that is allowed because sequence
                // numbers only need to increase.
                builder.AddAttribute(sequence + 4, "ReadOnly", true);
            }
            builder.AddAttribute(sequence + 5, "Value", value);
            // Together with Value, this forms the binding: each change calls setValue, which
            // writes into Name, Mail or the request before the next render.
            builder.AddAttribute(sequence + 6, "ValueChanged", EventCallback.Factory.Create<T>(this, setValue));
            builder.CloseComponent();
        }
   }
}
