/*
 * Calls the partner endpoints of the admin API with the injected HttpClient, one request per
 * method, and converts each response into the wrapper the caller receives with the ToResult or
 * ToBackendResult extension. The paths are relative, so they resolve against the client's base
 * address. Any text placed in a path or query goes through Uri.EscapeDataString first.
 */
using System.Net.Http.Json;
using admin_web.Application.Requests.Urbandelivery;
using admin_web.Application.Responses.UrbanDelivery;
using admin_web.Client.Infrastructure.Extensions;
using admin_web.Shared.Wrapper;
using static System.Uri;

namespace admin_web.Client.Infrastructure.Managers.Urbandelivery.Partners
{
    public class DortevexPartnerManager : IDortevexPartnerManager
    {
        private readonly HttpClient _httpClient;

        public DortevexPartnerManager(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<IResult<List<DortevexPartnerResponse>>> GetAllAsync(string state, string excludeState)
            => await (await _httpClient.GetAsync($"api/partners?state={EscapeDataString(state ?? "")}&excludeState={EscapeDataString(excludeState ?? "")}")).ToResult<List<DortevexPartnerResponse>>();

        public async Task<IResult<DortevexPartnerResponse>> GetAsync(string id)
            => await (await _httpClient.GetAsync($"api/partners/{EscapeDataString(id)}")).ToResult<DortevexPartnerResponse>();

        public async Task<IResult> UpdateRiderStateAsync(DortevexRiderStateRequest request)
            => await (await _httpClient.PutAsJsonAsync("api/partners/state", request)).ToResult();

        public async Task<IBackendResult> UpdatePartnerInfo(object partnerInfo)
            => await (await _httpClient.PutAsJsonAsync("api/partners", partnerInfo)).ToBackendResult();

        public async Task<IBackendResult> DeletePartner(string riderId)
            => await (await _httpClient.DeleteAsync($"api/partners/{EscapeDataString(riderId)}")).ToBackendResult();
    }
}
