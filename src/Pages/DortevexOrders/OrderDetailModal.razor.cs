/*
 * Backs an order-detail dialog that shows an order's pickup and delivery photos and lets the user
 * move the order to a new state using a row of state chips. After the first render it asks the
 * order manager which states the order is in and can change to. It then enables only the chips for
 * allowed states and selects the current one. ChangeOrderState sends the selected state and, on
 * success, runs the same refresh again.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using admin_web.Client.Infrastructure.Managers.Identity.Authentication;
using admin_web.Client.Infrastructure.Managers.Identity.Account;
using admin_web.Client.Infrastructure.Managers.Identity.Users;
using admin_web.Client.Infrastructure.Authentication;
using System.Net.Http;
using admin_web.Client.Infrastructure.Managers.Interceptors;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.JSInterop;
using admin_web.Client.Infrastructure.Managers.Preferences;
using admin_web.Client.Infrastructure.Managers.UrbanDelivery.Policies;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Maps;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Orders;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Partners;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Printing;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Settlement;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Users;
using admin_web.Application.Responses.UrbanDelivery;
using System.Collections.Generic;

namespace admin_web.Client.Pages.DortevexOrders
{
    [Authorize]
    public partial class OrderDetailModal
    {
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
        [Inject] private HttpClient _httpClient { get; set; }
        [Inject] private IDialogService _dialogService { get; set; }
        [Inject] private ISnackbar _snackBar { get; set; }
        [Inject] private IAuthorizationService _authorizationService { get; set; }
        [Inject] private BlazorHeroStateProvider _stateProvider { get; set; }
        [Inject] private NavigationManager _navigationManager { get; set; }
        [Inject] private IAccountManager _accountManager { get; set; }
        [Inject] private IAuthenticationManager _authenticationManager { get; set; }

        [CascadingParameter] MudDialogInstance MudDialog { get; set; }
        /// <summary>
        /// Defaults to an empty response so reading Order.order_id on first render does not fail
        /// when no order is passed. The image properties use null-conditional access and tolerate a
        /// null Order or Detail.
        /// </summary>
        [Parameter] public DortevexOrderResponse Order { get; set; } = new();
        
        /// <summary>
        /// These chip references stay null until the first render assigns them, which is why the
        /// refresh waits for OnAfterRenderAsync.
        /// </summary>
        private MudChip<object> ChipCreateRequest { get; set; }
        private MudChip<object> ChipCreateSimpleOrder { get; set; }
        private MudChip<object> ChipPayInprogress { get; set; }
        private MudChip<object> ChipPayCompleted { get; set; }
        private MudChip<object> ChipWaitPickup { get; set; }
        private MudChip<object> ChipWaitDelivery { get; set; }
        private MudChip<object> ChipComplete { get; set; }
        private MudChip<object> ChipCancelRequest { get; set; }
        private MudChip<object> ChipCanceled { get; set; }

        /// <summary>
        /// Builds a new array on every access, so it always holds the current chip references. If
        /// any chip is still null, reading chip.Value in the loop throws, and the refresh's catch
        /// reports it.
        /// </summary>
        private MudChip<object>[] Chips => new[]
        {
            ChipCreateRequest,
            ChipCreateSimpleOrder,
            ChipPayInprogress,
            ChipPayCompleted,
            ChipWaitPickup,
            ChipWaitDelivery,
            ChipComplete,
            ChipCancelRequest,
            ChipCanceled
        };

        private string CurrentState { get; set; }
        private string[] ChangeableState { get; set; }

        /// <summary>
        /// Starts empty, so ChangeOrderState sends nothing until a refresh or the user fills it.
        /// </summary>
        private ICollection<object> SelectedState { get; set; } = new List<object>();

        /// <summary>
        /// Splits the comma-separated URL list and takes the entry at the given position, or null
        /// when there are fewer entries. For example, "a.jpg,b.jpg" gives "a.jpg" here and "b.jpg"
        /// for PickImage1, while "a.jpg" alone makes PickImage1 null.
        /// </summary>
        private string PickImage0 => Order?.Detail?.pickup_url?.Split(',')?.Skip(0)?.Take(1)?.SingleOrDefault();
        private string PickImage1 => Order?.Detail?.pickup_url?.Split(',')?.Skip(1)?.Take(1)?.SingleOrDefault();

        /// <summary>
        /// Uses the same positional split as the pickup images, applied to the delivery URL list.
        /// </summary>
        private string DeliveryImage0 => Order?.Detail?.delivery_url?.Split(',')?.Skip(0)?.Take(1)?.SingleOrDefault();
        private string DeliveryImage1 => Order?.Detail?.delivery_url?.Split(',')?.Skip(1)?.Take(1)?.SingleOrDefault();

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                // Runs once, after the first render, so the chip @ref fields are assigned.
                if (firstRender)
                    await UpdateOrderStateChips();
            }
            catch (System.Exception ex)
            {
                // Only exceptions that escape UpdateOrderStateChips reach this point, and they go
                // to the console rather than the user.
                System.Console.WriteLine(ex.Message);
            }
        }

        private async Task UpdateOrderStateChips()
        {
            try
            {
                // If the response is not successful, nothing below runs: the chips keep their
                // current disabled flags and no message is shown.
                var res = await _dortevexOrderManager.InquiryChangeableOrderState(Order.order_id);
                if(res.success)
                {
                    CurrentState = res.data.current_state;
                    ChangeableState = res.data.changeable_state;

                    foreach (var chip in Chips)
                    {
                        // chip.Value is compared as a string. If ChangeableState is null, this
                        // throws, and the catch below reports it and drops the whole refresh.
                        if (ChangeableState.Contains(chip.Value as string))
                        {
                            // Sets the flag directly on the component instance. It only appears on
                            // screen after the StateHasChanged call below.
                            chip.Disabled = false;
                        }
                        else
                        {
                            chip.Disabled = true;
                        }
                    }
                    // Replaces the selection with the server's current state, discarding whatever
                    // the user picked. The chip set is single-selection, so exactly one
                    // value is expected here.
                    SelectedState.Clear();
                    // The current state shows as selected only if it equals some chip's Value
                    // string.
                    SelectedState.Add(CurrentState);
                    // A render is requested explicitly because changes made from
                    // OnAfterRenderAsync or an awaited handler are not otherwise re-rendered here.
                    StateHasChanged();
                }
            }
            catch (System.Exception ex)
            {
                _snackBar.Add(ex.Message, Severity.Error);
            }
        }

        private async Task ChangeOrderState()
        {
            // With nothing selected, no request is sent and no message is shown.
            if(SelectedState.Count > 0)
            {
                // Only the first selected value is used, and a non-string value turns into null
                // before it is sent. There is no catch in this method, so an exception from the
                // manager call propagates to whatever invoked it.
                var res = await _dortevexOrderManager.ChangeOrderState(Order.order_id, SelectedState.FirstOrDefault() as string);
                if(res.success)
                {
                    _snackBar.Add("배송상태 변경에 성공하였습니다.", Severity.Success);
                    // Re-queries the server so chip enablement follows the new state and the
                    // selection resets to the server's value.
                    await UpdateOrderStateChips();
                }
                else
                {
                    // On failure the chips and the selection stay as they were, so the user's pick
                    // remains selected even though the server state did not change.
                    _snackBar.Add("배송상태 변경 실패하였습니다.", Severity.Error);
                }
            }
        }
    }
}
