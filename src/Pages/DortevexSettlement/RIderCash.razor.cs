/*
 * Loads rider cash settlement records for a chosen date range and hands any selected row off to a
 * detail page. On first render the page fetches through the settlement manager, keeps the returned
 * rows or shows each error message in a snackbar, then marks itself loaded.
 */
using admin_web.Application.Responses.UrbanDelivery;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Orders;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Partners;
using admin_web.Client.Infrastructure.Managers.UrbanDelivery.Policies;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Settlement;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Users;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

using MudBlazor;

using static MudBlazor.CategoryTypes;

namespace admin_web.Client.Pages.DortevexSettlement
{
    [Authorize]
    [Authorize(Policy = "Permissions.Products.View")]
    public partial class RIderCash
    {
        [Inject] private IDortevexSettlementManager _dortevexSettlementManager { get; set; }
        [Inject] private ISnackbar _snackBar { get; set; }
        [Inject] private NavigationManager _navigationManager { get; set; }
        private List<DortevexSettlementRiderCashResponse> _settlement = new();

        private bool _loaded;

        /// <summary>
        /// Runs from one month before today to seven days after today; the fetch uses the same
        /// bounds when either end is null.
        /// </summary>
        private DateRange _dateRange = new DateRange(DateTime.Today.AddMonths(-1), DateTime.Today.AddDays(7));

        /// <summary>
        /// Null and false both become "N"; reading back, only an exact "Y" gives true.
        /// </summary>
        private BoolConverter<string> YesNoToBoolConverter = new BoolConverter<string>
        {
            GetFunc = b => b ?? false ? "Y" : "N",
            SetFunc = s => s == "Y",
        };

        protected override async Task OnInitializedAsync()
        {
            await GetSettlemntRiderCash();
            // Set after the fetch finishes, whether or not it succeeded.
            _loaded = true;

        }

        private async Task GetSettlemntRiderCash()
        {

            var response = await _dortevexSettlementManager.GetRiderCashSettlement(
                _dateRange.Start ?? DateTime.Today.AddMonths(-1),
                _dateRange.End ?? DateTime.Today.AddDays(7));

            if (response.Succeeded)
            {
                // The list changes only on success; after a failure it keeps its previous rows,
                // which are empty at first.
                _settlement = response.Data.ToList();
            }
            else
            {
                foreach (var message in response.Messages)
                {
                    _snackBar.Add(message, Severity.Error);
                }
            }
        }

        void ViewDetail(int idx)
        {
            // The index goes into the route unchanged.
            _navigationManager.NavigateTo($"/dortevex_settlement/rider_cash_detail/{idx}");
        }
    }
}
