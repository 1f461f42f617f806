/*
 * Calls the settlement endpoints of the admin API. Rider cash settlements are listed by date
 * range, read one at a time by index, and updated. A user's point history is read or charged. Each
 * method makes one HTTP request on the injected HttpClient and converts the response with ToResult
 * or ToBackendResult.
 */
using System.Net.Http.Json;
using admin_web.Application.Requests.Urbandelivery;
using admin_web.Application.Responses.UrbanDelivery;
using admin_web.Client.Infrastructure.Extensions;
using admin_web.Shared.Wrapper;
using static System.Uri;

namespace admin_web.Client.Infrastructure.Managers.Urbandelivery.Settlement
{
    public class DortevexSettlementManager : IDortevexSettlementManager
    {
        private readonly HttpClient _httpClient;

        public DortevexSettlementManager(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<IResult<List<DortevexSettlementRiderCashResponse>>> GetRiderCashSettlement(DateTime start, DateTime end)
            => await (await _httpClient.GetAsync($"api/settlement/rider-cash?start={start:yyyy-MM-dd}&end={end:yyyy-MM-dd}")).ToResult<List<DortevexSettlementRiderCashResponse>>();

        public async Task<IResult<DortevexSettlementRiderCashDetailResponse>> GetRiderCashSettlementDetail(int idx)
            => await (await _httpClient.GetAsync($"api/settlement/rider-cash/{idx}")).ToResult<DortevexSettlementRiderCashDetailResponse>();

        public async Task<IResult> UpdateRiderCashSettlement(DortevexRiderSettlementRequest request)
            => await (await _httpClient.PutAsJsonAsync("api/settlement/rider-cash", request)).ToResult();

        public async Task<IResult<List<DortevexSettlementUserPointResponse>>> GetUserPoint(string userIdx)
            => await (await _httpClient.GetAsync($"api/settlement/user-point/{EscapeDataString(userIdx)}")).ToResult<List<DortevexSettlementUserPointResponse>>();

        public async Task<IBackendResult> ChargeUserPoint(DortevexChargerUserPointRequest request)
            => await (await _httpClient.PostAsJsonAsync("api/settlement/user-point", request)).ToBackendResult();
    }
}
