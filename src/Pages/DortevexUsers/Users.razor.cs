/*
 * Shows a searchable table of users for authorized staff, with row actions to open a user's detail
 * page or delete a user. On initialization it resolves the signed-in principal and then fetches
 * the full user list once through the user manager into _userList. Filtering happens entirely on
 * the client: Search is evaluated per row against _searchString. Deletion confirms through a
 * dialog, calls the manager with the user's id, and on success reloads the list and re-renders.
 * Failed loads and deletes surface as error snackbars.
 */
using admin_web.Application.Extensions;
using admin_web.Application.Responses.UrbanDelivery;
using admin_web.Client.Infrastructure.Authentication;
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
using admin_web.Shared.Constants.Permission;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json;
using static System.Net.WebRequestMethods;

namespace admin_web.Client.Pages.DortevexUsers
{
    [Authorize]

    [Route("/dortevex_users/users")]
    [Authorize(Policy = Permissions.Products.View)]
    public partial class Users
    {

        [Inject] private IStringLocalizer<Users> _localizer { get; set; }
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
        [Inject] private Client.Infrastructure.Managers.Identity.Account.IAccountManager _accountManager { get; set; }
        [Inject] private Client.Infrastructure.Managers.Identity.Authentication.IAuthenticationManager _authenticationManager { get; set; }


        /// <summary>
        /// Holds the rows shown in the table; replaced wholesale on each successful load and left
        /// as it was when a load fails.
        /// </summary>
        private List<DortevexUserResponse> _userList = new();
        private DortevexUserResponse _user = new DortevexUserResponse() { };
        /// <summary>
        /// Starts empty, so every row passes Search until the user types something.
        /// </summary>
        private string _searchString = "";
        private ClaimsPrincipal _currentUser;
        /// <summary>
        /// Becomes true after the first load attempt finishes, whether it succeeded or not.
        /// </summary>
        private bool _loaded;

        protected override async Task OnInitializedAsync()
        {
            // The principal is resolved before the fetch, so it is set by the time the list is
            // populated.
            _currentUser = await _authenticationManager.CurrentUser();
            await GetUsersAsync();
            _loaded = true;
        }

        /// <summary>
        /// Fetches the complete list in a single call; there is no paging, so Search filters
        /// everything fetched here.
        /// </summary>
        private async Task GetUsersAsync()
        {
            var response = await _dortevexUserManager.GetAllAsync();

            if (response.Succeeded)
            {
                _userList = response.Data.ToList();
            }
            else
            {
                // Each server message becomes its own error snackbar, and _userList keeps its
                // previous contents.
                foreach (var message in response.Messages)
                {
                    _snackBar.Add(message, Severity.Error);
                }
            }
        }

        /// <summary>
        /// Returns true if any of six text fields contains the search text, ignoring case; for
        /// example "kim" matches a first_name of "Kim".
        /// </summary>
        private bool Search(DortevexUserResponse user)
        {
            // A blank or whitespace-only search matches every row.
            if (string.IsNullOrWhiteSpace(_searchString)) return true;
            // The null-conditional call with == true makes a null field count as no match instead
            // of throwing.
            if (user.user_id?.Contains(_searchString, StringComparison.OrdinalIgnoreCase) == true)
                return true;
            if (user.first_name?.Contains(_searchString, StringComparison.OrdinalIgnoreCase) == true)
                return true;
            if (user.mobile_phone?.Contains(_searchString, StringComparison.OrdinalIgnoreCase) == true)
                return true;
            if (user.address?.Contains(_searchString, StringComparison.OrdinalIgnoreCase) == true)
                return true;
            if (user.address2?.Contains(_searchString, StringComparison.OrdinalIgnoreCase) == true)
                return true;
            if (user.memo?.Contains(_searchString, StringComparison.OrdinalIgnoreCase) == true)
                return true;
            return false;
        }

        /// <summary>
        /// Navigates by the numeric index passed in, not by the string user_id that DeleteUser
        /// uses.
        /// </summary>
        private void ViewDetail(int userIdx)
        {
            _navigationManager.NavigateTo($"/dortevex_users/{userIdx}");
        }

        /// <summary>
        /// Because the method is async void, callers cannot await it, and the list reload happens
        /// after the handler has already returned.
        /// </summary>
        private async void DeleteUser(string userId)
        {
            var parameters = new DialogParameters();
            parameters.Add(nameof(DeleteUserModal.ContentText), userId + " 사용자를 삭제하시겠습니까? 이 작업은 되돌릴 수 없습니다.");
            parameters.Add(nameof(DeleteUserModal.ButtonText), "삭제");
            parameters.Add(nameof(DeleteUserModal.Color), Color.Error);
            var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.ExtraSmall };
            var dialog = _dialogService.Show<DeleteUserModal>("탈퇴", parameters, options);
            // Waits for the dialog to close; dismissing it with the close button leaves it
            // canceled, so nothing is deleted.
            var result = await dialog.Result;
            if (!result.Canceled)
            {
                var response = await _dortevexUserManager.DeleteUser(userId);
                // Success is read from the response's success flag, not from the Succeeded and
                // Messages pair used by GetUsersAsync.
                if (response.success)
                {
                    _snackBar.Add("삭제가 성공하였습니다.", Severity.Success);
                    // Refetches from the server rather than removing the row locally, so the table
                    // reflects the current server state.
                    await GetUsersAsync();
                    StateHasChanged();
                }
                else
                {
                    _snackBar.Add("삭제가 실패하였습니다.", Severity.Error);
                }
            }


        }

        /// <summary>
        /// true maps to "Y" and any other value to "N". Converting back, only the exact text "Y"
        /// yields true, so "y" or an empty string yields false.
        /// </summary>
        MudBlazor.BoolConverter<string> YesNoToBoolConverter =
    new() { GetFunc = value => value == true ? "Y" : "N", SetFunc = text => text == "Y" };
    }
}
