/*
 * Renders an authorized modal dialog that edits a rider cash settlement request and submits it
 * through the settlement manager. BuildRenderTree wraps everything in an EditForm bound to
 * SettlementRequest, captures the FluentValidation validator, and lays out the text fields and
 * buttons inside a MudDialog. Each field writes straight back into SettlementRequest on every
 * keystroke, which re-renders the component, so the submit button's enabled state is recomputed
 * from the validator each time. A valid submit sends the request, closes the dialog on success,
 * and keeps it open with an error snackbar otherwise.
 */
using admin_web.Application.Requests.Urbandelivery;
using Blazored.FluentValidation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using MudBlazor.Utilities;
using System;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using admin_web.Application.Responses.UrbanDelivery;
using admin_web.Client.Infrastructure.Managers;

namespace admin_web.Client.Pages.DortevexSettlement
{
    [Authorize]
    public class RiderCashSettlementModal : ComponentBase
    {
        #region :: 속성

        /// <summary>
        /// 검증
        /// </summary>
        private FluentValidationValidator _fluentValidationValidator;

        /// <summary>
        /// 체크
        /// </summary>
        private bool Validated => _fluentValidationValidator.Validate(options => { options.IncludeAllRuleSets(); });

        /// <summary>
        /// Cascaded by MudBlazor's dialog host; Cancel and a successful SubmitAsync both end the
        /// dialog through it.
        /// </summary>
        [CascadingParameter] private MudDialogInstance MudDialog { get; set; }

        /// <summary>
        /// The fields edit this object in place, so the same instance is both the form model and
        /// the payload sent by SubmitAsync.
        /// </summary>
        [Parameter] public DortevexRiderSettlementRequest SettlementRequest { get; set; } = new();

        #endregion

        #region :: 인젝션

        [Inject] private Infrastructure.Managers.Urbandelivery.Maps.IKakaoMapManager _kakaoMapManager { get; set; }
        [Inject] private Infrastructure.Managers.Urbandelivery.Printing.IDortevexPrintingManager _dortevexPrintingManager { get; set; }
        [Inject]
        private Infrastructure.Managers.UrbanDelivery.Policies.IDortevexPolicyManager _dortevexPolicyManager { get; set; }
        [Inject]
        private Infrastructure.Managers.Urbandelivery.Settlement.IDortevexSettlementManager _dortevexSettlementManager { get; set; }
        [Inject] private Infrastructure.Managers.Urbandelivery.Orders.IDortevexOrderManager _dortevexOrderManager { get; set; }
        [Inject] private Infrastructure.Managers.Urbandelivery.Partners.IDortevexPartnerManager _dortevexPartnerManager { get; set; }
        [Inject] private Infrastructure.Managers.Urbandelivery.Users.IDortevexUserManager _dortevexUserManager { get; set; }
        
        [Inject] private IJSRuntime _jsRuntime { get; set; }
        [Inject] private Blazored.LocalStorage.ILocalStorageService _localStorage { get; set; }
        [Inject] private admin_web.Client.Infrastructure.Managers.Identity.Users.IUserManager _userManager { get; set; }
        [Inject] private admin_web.Client.Infrastructure.Managers.Preferences.ClientPreferenceManager _clientPreferenceManager { get; set; }
        [Inject] private Infrastructure.Managers.Interceptors.IHttpInterceptorManager _interceptor { get; set; }
        [Inject] private HttpClient _httpClient { get; set; }
        [Inject] private IDialogService _dialogService { get; set; }
        [Inject] private ISnackbar _snackBar { get; set; }
        [Inject] private IAuthorizationService _authorizationService { get; set; }
        [Inject] private admin_web.Client.Infrastructure.Authentication.BlazorHeroStateProvider _stateProvider { get; set; }
        [Inject] private NavigationManager _navigationManager { get; set; }
        [Inject] private Infrastructure.Managers.Identity.Account.IAccountManager _accountManager { get; set; }
        [Inject] private Infrastructure.Managers.Identity.Authentication.IAuthenticationManager _authenticationManager { get; set; }

        #endregion

        /// <summary>
        /// 취소
        /// </summary>
        private void Cancel()
        {
            MudDialog.Cancel();
        }

        /// <summary>
        /// Runs only through the EditForm's OnValidSubmit, so it is reached only after the form's
        /// validation passes.
        /// </summary>
        private async Task SubmitAsync()
        {
            try
            {
                // Sends the request exactly as the fields left it; no further mapping or checking
                // happens here.
                var response = await _dortevexSettlementManager.UpdateRiderCashSettlement(SettlementRequest);
                if (response.Succeeded)
                {
                    _snackBar.Add("정산성공", Severity.Success);
                    // The dialog closes only on success, so on failure the user keeps the entered
                    // values and can retry.
                    MudDialog.Close();
                }
                else
                {
                    _snackBar.Add("정산실패", Severity.Error);
                }
            }
            catch (Exception e)
            {
                // Exceptions from the call end up here as an error snackbar with the exception
                // message, and the dialog stays open.
                _snackBar.Add(e.Message, Severity.Error);
            }

        }

        /// <summary>
        /// Written by hand with a RenderTreeBuilder, so sequence numbers must stay constant per
        /// call site for Blazor's diffing to match elements between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<EditForm>(0);
            builder.AddAttribute(1, "Model", SettlementRequest);
            // Binding to this component as receiver makes Blazor re-render it after SubmitAsync
            // completes.
            builder.AddAttribute(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SubmitAsync));
            builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
            {
                formBuilder.OpenComponent<FluentValidationValidator>(4);
                // Stores the validator instance so that the Validated property can run it on
                // demand while the buttons render.
                formBuilder.AddComponentReferenceCapture(5, value => _fluentValidationValidator = (FluentValidationValidator)value);
                formBuilder.CloseComponent();

                formBuilder.OpenComponent<MudBlazor.MudDialog>(6);
                // The content and the action buttons are supplied as separate fragments, and
                // MudDialog places them in its body and action area.
                formBuilder.AddAttribute(7, "DialogContent", (RenderFragment)BuildDialogContent);
                formBuilder.AddAttribute(8, "DialogActions", (RenderFragment)BuildDialogActions);
                formBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// 입력 항목
        /// </summary>
        private void BuildDialogContent(RenderTreeBuilder builder)
        {
            // Each call passes its own region sequence (0 to 4), so AddTextField can reuse inner
            // sequence numbers 0 to 8 for every field without collisions.
            AddTextField(builder, 0, () => SettlementRequest.Name, "예금주", SettlementRequest.Name, value => SettlementRequest.Name = value);
            AddTextField(builder, 1, () => SettlementRequest.BankName, "입금 은행", SettlementRequest.BankName, value => SettlementRequest.BankName = value);
            AddTextField(builder, 2, () => SettlementRequest.AccountNo, "계좌번호", SettlementRequest.AccountNo, value => SettlementRequest.AccountNo = value);
            // The amount field shows an end adornment and formats its value with "N0", which
            // groups thousands with no decimals, so 1234567 displays as 1,234,567.
            AddTextField(builder, 3, () => SettlementRequest.Amount, "정산 금액", SettlementRequest.Amount, value => SettlementRequest.Amount = value, "원", "N0");
            AddTextField(builder, 4, () => SettlementRequest.Memo, "메모", SettlementRequest.Memo, value => SettlementRequest.Memo = value);
        }

        /// <summary>
        /// The field expression drives the "For" binding used for validation messages, while value
        /// and setValue give the two-way binding; T comes from the model property.
        /// </summary>
        private void AddTextField<T>(RenderTreeBuilder builder, int sequence, Expression<Func<T>> field, string label, T value, Action<T> setValue, string adornmentText = null, string format = null)
        {
            // Opening a region gives the field its own sequence-number space, which keeps fields
            // apart from one another in the diff.
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTextField<T>>(0);
            // Immediate makes ValueChanged fire on each keystroke instead of on blur, so the model
            // and the submit button's state keep up with typing.
            builder.AddAttribute(1, "Immediate", true);
            builder.AddAttribute(2, "For", field);
            // Sequence numbers 3, 4 and 6 are skipped when the optional attributes are absent, but
            // the numbers of the remaining attributes stay fixed.
            if (adornmentText != null)
            {
                builder.AddAttribute(3, "Adornment", Adornment.End);
                builder.AddAttribute(4, "AdornmentText", adornmentText);
            }
            builder.AddAttribute(5, "Label", label);
            if (format != null)
            {
                builder.AddAttribute(6, "Format", format);
            }
            builder.AddAttribute(7, "Value", value);
            // The callback uses this component as receiver, so every change triggers a re-render
            // of the modal and a new Validated check.
            builder.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<T>(this, setValue));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// 버튼
        /// </summary>
        private void BuildDialogActions(RenderTreeBuilder builder)
        {
            // Cancel is a plain button rather than a submit button, so clicking it skips
            // validation and ends the dialog as canceled.
            builder.OpenComponent<MudButton>(0);
            builder.AddAttribute(1, "Variant", Variant.Filled);
            builder.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Cancel")));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(4);
            builder.AddAttribute(5, "Variant", Variant.Filled);
            builder.AddAttribute(6, "ButtonType", ButtonType.Submit);
            // Re-evaluated on every render by running the captured validator with all rule sets,
            // so the button stays disabled until the whole request is valid.
            builder.AddAttribute(7, "Disabled", !Validated);
            builder.AddAttribute(8, "Color", Color.Success);
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(content => content.AddContent(0, "DEPOSIT")));
            builder.CloseComponent();
        }
    }
}
