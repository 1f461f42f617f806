/*
 * Shows one image, given by the caller through ImageUrl, inside a MudBlazor dialog sized to the
 * browser window. BuildRenderTree first writes an inline style block that defines the fit class.
 * It then opens a MudDialog with an empty title and a centred flex div holding a MudImage that
 * uses that class, so the image shrinks to fit while keeping its proportions.
 */
using Blazored.LocalStorage;
using MudBlazor;
using System.Net.Http;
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
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Authorization;
using Microsoft.JSInterop;

namespace admin_web.Client.Pages.DortevexOrders;

[Authorize]
public class ImagePopupModal : ComponentBase
{
    /// <summary>
    /// Set by whoever opens the dialog and passed unchanged to the image's Src on each render.
    /// </summary>
    [Parameter]
    public string ImageUrl { get; set; }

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
    /// The numbers 0–11 are fixed sequence numbers that Blazor uses to match frames between
    /// renders, so each must stay a unique literal at its call site rather than being computed.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Raw markup goes in ahead of the dialog because the fit class used on the image below
        // exists only here; with width and height auto, a 2000×1000 image in a 1000px-wide window
        // is capped at 800px wide and so drawn 400px tall.
        builder.AddMarkupContent(0, "<style>\r\n    .fit {\r\n        max-width: 80vw;\r\n        height: auto;\r\n        max-height: 100vh;\r\n        width: auto;\r\n    }\r\n</style>\r\n");
        builder.OpenComponent<MudDialog>(1);
        // An empty fragment leaves the dialog's title area blank.
        builder.AddAttribute(2, "TitleContent", (RenderFragment)(titleBuilder => { }));
        builder.AddAttribute(3, "DialogContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.OpenElement(4, "div");
            contentBuilder.AddAttribute(5, "class", "d-flex justify-center align-center");
            contentBuilder.OpenComponent<MudImage>(6);
            // Cover fills the image's own box, but the fit class sizes that box from the image's
            // natural ratio, so nothing is cropped.
            contentBuilder.AddAttribute(7, "ObjectFit", ObjectFit.Cover);
            contentBuilder.AddAttribute(8, "Src", ImageUrl);
            contentBuilder.AddAttribute(9, "Alt", "x");
            contentBuilder.AddAttribute(10, "Elevation", 25);
            contentBuilder.AddAttribute(11, "Class", "rounded-lg fit");
            // Closes must mirror the opens, the component before the div, or the tree nesting
            // breaks.
            contentBuilder.CloseComponent();
            contentBuilder.CloseElement();
        }));
        builder.CloseComponent();
    }
}
