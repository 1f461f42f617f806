/*
 * Loads partners with status "APPROVED" once when the page initializes, filters them locally with
 * Search, opens a per-partner detail route and deletes a partner after a confirmation dialog.
 * _partnerList is replaced wholesale on each successful load, so a successful delete fetches the
 * list again and forces a re-render. _loaded becomes true after the first fetch ends, whether it
 * succeeded or not.
 */
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Partners;
using Microsoft.Extensions.Localization;
using admin_web.Client.Pages.DortevexOrders;
using admin_web.Application.Responses.UrbanDelivery;
using admin_web.Client.Infrastructure.Managers.UrbanDelivery.Policies;
using admin_web.Shared.Wrapper;
using MudBlazor;
using System;
using System.Linq;
using System.Threading.Tasks;
using AntDesign.Charts;
using System.Collections.Generic;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Maps;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Orders;
using GoogleMapsComponents;
using GoogleMapsComponents.Maps;
using admin_web.Application.Requests.Urbandelivery;
using Microsoft.AspNetCore.Components;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Printing;
using System.Security.Claims;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Settlement;

namespace admin_web.Client.Pages.DortevexPartners
{
  public partial class Partners
  {
        [Inject] private IDortevexPartnerManager _dortevexPartnerManager { get; set; }
        [Inject] private ISnackbar _snackBar { get; set; }
        [Inject] private NavigationManager _navigationManager { get; set; }
        [Inject] private IDialogService _dialogService { get; set; }
        [Inject] private IStringLocalizer<Partners> _localizer { get; set; }
        private List<DortevexPartnerResponse> _partnerList = new();
        private DortevexPartnerResponse _partner = new();
        private string _searchString = "";
        private bool _loaded;

        /// <summary>
        /// true maps to "Y" and false or null to "N"; converting back, only the exact text "Y"
        /// gives true, so "y" or "" give false.
        /// </summary>
        private BoolConverter<string> YesNoToBoolConverter = new BoolConverter<string>
        {
            GetFunc = value => value == true ? "Y" : "N",
            SetFunc = text => text == "Y"
        };

        protected override async Task OnInitializedAsync()
        {
            await GetPartnersAsync();
           
            // Set only after the awaited fetch, so it marks the end of the first load even when
            // that load reported errors.
            _loaded = true;
        }
        private async Task GetPartnersAsync()
        {
            var response = await _dortevexPartnerManager.GetAllAsync("APPROVED", null);
            // On failure _partnerList keeps its previous contents (empty on first load) and each
            // returned message becomes its own error snackbar.
            if (response.Succeeded)
            {
                _partnerList = response.Data.ToList();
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
        /// Returns true for a blank search or when any of six text fields contains the search text,
        /// ignoring case; the ?. with == true makes a null field count as no match, so searching
        /// "kim" matches a first_name of "KIM".
        /// </summary>
        private bool Search(DortevexPartnerResponse partner)
        {
            if (string.IsNullOrWhiteSpace(_searchString)) return true;
            if (partner.rider_id?.Contains(_searchString, StringComparison.OrdinalIgnoreCase) == true) return true;
            if (partner.first_name?.Contains(_searchString, StringComparison.OrdinalIgnoreCase) == true) return true;

            if (partner.mobile_phone?.Contains(_searchString, StringComparison.OrdinalIgnoreCase) == true) return true;

            if (partner.address?.Contains(_searchString, StringComparison.OrdinalIgnoreCase) == true) return true;
            if (partner.address2?.Contains(_searchString, StringComparison.OrdinalIgnoreCase) == true) return true;

            if (partner.memo?.Contains(_searchString, StringComparison.OrdinalIgnoreCase) == true) return true;

            return false;
        }
        private void ViewDetail(int riderIdx)
        {
            // forceLoad false keeps this a client-side route change without a full page reload.
            _navigationManager.NavigateTo($"/dortevex_partners/{riderIdx}", forceLoad: false);
        }
        private async void DeletePartner(string? partnerId)
        {

            var parameters = new DialogParameters
            {
                { nameof(DeleteOrderModal.ContentText), partnerId + " 파트너를 삭제하시겠습니까? 이 작업은 되돌릴 수 없습니다." },
                { nameof(DeleteOrderModal.ButtonText), "삭제" },
                { nameof(DeleteOrderModal.Color),  MudBlazor.Color.Error }
            };

            var options = new DialogOptions() { CloseButton = true, MaxWidth = MaxWidth.ExtraExtraLarge };

            // The dialog receives its confirmation text, button label and error color through the
            // parameters above.
            var dialog = _dialogService.Show<DeleteOrderModal>("탈퇴", parameters, options);
            var result = await dialog.Result;
            // Deletion runs only when the dialog was closed without cancelling, so the close
            // button leaves the partner untouched.
            if (result.Canceled == false)
            {
                var response = await _dortevexPartnerManager.DeletePartner(partnerId);
                if (response.success)
                {
                    _snackBar.Add("삭제가 성공하였습니다." , Severity.Success);
                    // Because this method is async void, the renderer does not await it, so the
                    // list is reloaded and StateHasChanged is called to show the change.
                    await GetPartnersAsync();
                    this.StateHasChanged();

                }
                else
                {
                    _snackBar.Add("삭제가 실패하였습니다.", Severity.Error);
                }
            }
        }
    }
}
