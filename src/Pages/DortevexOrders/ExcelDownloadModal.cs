/*
 * Shows a date-range picker inside a MudBlazor dialog and returns the chosen range to whoever
 * opened the dialog. The render tree is built by hand rather than from markup. The content area
 * holds a heading and two inline date pickers, bound two-way to StartDate and EndDate. The action
 * area holds Cancel and Download buttons, which end the dialog through the cascaded dialog
 * instance, with or without a DateRange result.
 */
using System;
using System.Net.Http;
using System.Text.Json;

using AntDesign;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;

using admin_web.Client.Infrastructure.Extensions;
using admin_web.Client.Infrastructure.Managers.Identity.Account;
using admin_web.Client.Infrastructure.Managers.Identity.Authentication;
using admin_web.Client.Infrastructure.Managers.Identity.Users;
using admin_web.Client.Infrastructure.Managers.Preferences;
using admin_web.Client.Infrastructure.Authentication;
using admin_web.Client.Infrastructure.Managers.Interceptors;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Settlement;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Maps;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Printing;
using admin_web.Client.Infrastructure.Managers.UrbanDelivery.Policies;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Orders;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Partners;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Users;

namespace admin_web.Client.Pages.DortevexOrders
{
    [Authorize]
    public class ExcelDownloadModal : ComponentBase
    {
        /// <summary>
        /// Supplied only when the component is opened through the MudBlazor dialog service. Submit
        /// and Cancel both call into it, so the component must not be rendered on its own.
        /// </summary>
        [CascadingParameter] private MudDialogInstance MudDialog { get; set; }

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
        /// Start defaults to midnight two months before today and end to midnight tomorrow, so the
        /// preselected range takes in all of today. Both are nullable because the pickers bind to
        /// DateTime? values.
        /// </summary>
        public DateTime? StartDate { get; set; } = DateTime.Today.AddMonths(-2);
        public DateTime? EndDate { get; set; } = DateTime.Today.AddDays(1);

        /// <summary>
        /// Sequence numbers must stay fixed for each source position so the diffing can match
        /// frames between renders. New frames need fresh numbers rather than a renumbering of
        /// existing ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudText>(2);
                // AddMarkupContent inserts the heading string as raw markup, whereas the button
                // labels below use AddContent, which renders plain text.
                content.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(4, "Excel 다운로드 범위 선택")));
                content.CloseComponent();

                content.OpenElement(5, "div");
                content.AddAttribute(6, "class", "d-flex flex-row gap-4");

                content.OpenComponent<MudDatePicker>(7);
                content.AddAttribute(8, "PickerVariant", PickerVariant.Static);
                content.AddAttribute(9, "Rounded", true);
                content.AddAttribute(10, "Elevation", 1);
                // Date feeds the picker its current value, and DateChanged writes the selection
                // back. Together they form a manual two-way binding.
                content.AddAttribute(11, "Date", StartDate);
                // An EventCallback created with this as receiver makes this component re-render
                // after the assignment, so the picker is redrawn with the new StartDate.
                content.AddAttribute(12, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => StartDate = value));
                content.CloseComponent();

                content.OpenComponent<MudDatePicker>(13);
                content.AddAttribute(14, "PickerVariant", PickerVariant.Static);
                content.AddAttribute(15, "Rounded", true);
                content.AddAttribute(16, "Elevation", 1);
                content.AddAttribute(17, "Date", EndDate);
                // Same binding as the start picker, but it writes EndDate. The two pickers are
                // independent, so nothing here keeps the end after the start.
                content.AddAttribute(18, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => EndDate = value));
                content.CloseComponent();

                content.CloseElement();
            }));
            builder.AddAttribute(19, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(20);
                actions.AddAttribute(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(22, "ChildContent", (RenderFragment)(text => text.AddContent(23, "Cancel")));
                actions.CloseComponent();

                actions.OpenComponent<MudButton>(24);
                actions.AddAttribute(25, "Color", MudBlazor.Color.Info);
                actions.AddAttribute(26, "Variant", MudBlazor.Variant.Filled);
                // The Download button is the only path that produces a result; any other way of
                // leaving the dialog yields no range.
                actions.AddAttribute(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                actions.AddAttribute(28, "ChildContent", (RenderFragment)(text => text.AddContent(29, "Download")));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps the current StartDate and EndDate in a DateRange exactly as picked. The caller of
        /// the dialog must therefore be ready for null dates or a start later than the end.
        /// </summary>
        void Submit()
        {
            MudDialog.Close(DialogResult.Ok(new DateRange(StartDate, EndDate)));
        }
        private void Cancel()
        {
            // Ends the dialog with a cancelled result, so the caller's awaited result reports
            // cancellation and carries no DateRange.
            MudDialog.Cancel();
        }
    }
}
