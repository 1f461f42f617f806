/*
 * Shows a confirmation dialog inside a MudBlazor dialog, with a message supplied by the caller and
 * two buttons. ContentText, ButtonText and Color come in as parameters, and the cascaded dialog
 * instance ties the buttons back to whoever opened the dialog. Pressing the coloured button closes
 * the dialog with an Ok result carrying true. Pressing Cancel cancels it, so the opener learns the
 * choice from the dialog's result.
 */
using System.Net.Http;
using admin_web.Client.Infrastructure.Authentication;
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
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

namespace admin_web.Client.Pages.DortevexOrders;

[Authorize]
public class DeleteOrderModal : ComponentBase
{
    /// <summary>
    /// MudBlazor supplies this when the component is shown as a dialog. Submit and Cancel both
    /// dereference it, so the buttons work only when the component is opened that way.
    /// </summary>
    [CascadingParameter] private MudDialogInstance MudDialog { get; set; }

    /// <summary>
    /// Text of the dialog body, rendered as-is inside a MudText.
    /// </summary>
    [Parameter] public string ContentText { get; set; }
    /// <summary>
    /// Label of the confirming button; the other button's label is always Cancel.
    /// </summary>
    [Parameter] public string ButtonText { get; set; }
    /// <summary>
    /// Colour applied only to the confirming button.
    /// </summary>
    [Parameter] public Color Color { get; set; }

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
    /// Builds the markup by hand: a MudDialog whose DialogContent fragment holds the message and
    /// whose DialogActions fragment holds the two buttons. The sequence numbers 0 to 16 let
    /// Blazor's diffing match frames between renders, so keep each one unique and unchanged when
    /// editing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudText>(2);
            content.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(4, ContentText)));
            content.CloseComponent();
        }));
        builder.AddAttribute(5, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(6);
            // Creating the callback with this as receiver makes the component re-render after the
            // click handler runs.
            actions.AddAttribute(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(8, "ChildContent", (RenderFragment)(text => text.AddContent(9, "Cancel")));
            actions.CloseComponent();
            actions.AddMarkupContent(10, "\r\n        ");
            actions.OpenComponent<MudButton>(11);
            actions.AddAttribute(12, "Color", Color);
            // The Filled variant sets the confirming button apart from the Cancel button, which
            // keeps MudButton's default variant.
            actions.AddAttribute(13, "Variant", Variant.Filled);
            actions.AddAttribute(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            actions.AddAttribute(15, "ChildContent", (RenderFragment)(text => text.AddContent(16, ButtonText)));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void Submit()
    {
        // This is the only outcome that is not cancelled; an opener reading the result's data sees
        // true only from here.
        MudDialog.Close(DialogResult.Ok(true));
    }

    private void Cancel()
    {
        // Reports a cancelled result with no data to the opener.
        MudDialog.Cancel();
    }
}
