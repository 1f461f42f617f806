/*
 * Typed client for the order endpoints. Each method builds a relative URL, escaping its string
 * arguments, and sends it through the shared HttpClient, whose handler attaches the stored token.
 * Most responses are then wrapped by the ToResult or ToBackendResult extensions, and which wrapper
 * is used depends on the endpoint, so callers must handle both result shapes. The Excel export
 * alone returns raw bytes and throws when the request fails.
 */
using System.Net.Http.Json;
using admin_web.Application.Requests.Urbandelivery;
using admin_web.Application.Responses.UrbanDelivery;
using admin_web.Client.Infrastructure.Extensions;
using admin_web.Shared.Wrapper;
using static System.Uri;

namespace admin_web.Client.Infrastructure.Managers.Urbandelivery.Orders
{
    public class DortevexOrderManager : IDortevexOrderManager
    {
        private readonly HttpClient _httpClient;

        public DortevexOrderManager(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<IResult<List<DortevexOrderResponse>>> GetAllAsync(bool? UnassignedOnly = null, bool? NoPaging = null, bool includeDeleted = false,
            int pageNumber = 0, int pageSize = 10, string orderBy = null, string orderDirection = null, string searchString = null, bool isNoCritic = false)
        {
            // Null and false nullable flags are both sent as False, since == true turns null into
            // false, and interpolated bools render as "True" or "False". Null sort or search
            // strings are sent as empty values.
            var url = $"api/orders?unassignedOnly={UnassignedOnly == true}&noPaging={NoPaging == true}&includeDeleted={includeDeleted}&pageNumber={pageNumber}&pageSize={pageSize}"
                + $"&orderBy={EscapeDataString(orderBy ?? "")}&orderDirection={EscapeDataString(orderDirection ?? "")}&searchString={EscapeDataString(searchString ?? "")}&isNoCritic={isNoCritic}";
            return await (await _httpClient.GetAsync(url)).ToResult<List<DortevexOrderResponse>>();
        }

        public async Task<IResult<DortevexOrderResponse>> GetOrderBySubOrderIdAsync(string subOrderId)
            => await (await _httpClient.GetAsync($"api/orders/by-sub-order/{EscapeDataString(subOrderId)}")).ToResult<DortevexOrderResponse>();

        public async Task<IResult<List<DortevexMonitoringOrderResponse>>> GetMonitoringAssignWaitOrderAsync(int pageNumber, int pageSize)
            => await (await _httpClient.GetAsync($"api/monitoring/assign-wait?pageNumber={pageNumber}&pageSize={pageSize}")).ToResult<List<DortevexMonitoringOrderResponse>>();

        public async Task<IResult<List<DortevexOrderAddrResponse>>> GetOrderAddrs(string mobilePhone, int limit)
            => await (await _httpClient.GetAsync($"api/orders/addrs?mobilePhone={EscapeDataString(mobilePhone)}&limit={limit}")).ToResult<List<DortevexOrderAddrResponse>>();

        public async Task<IResult<DortevexRecipientResponse>> GetRecipientAsync(string mobile_phone)
            => await (await _httpClient.GetAsync($"api/recipients/{EscapeDataString(mobile_phone ?? "")}")).ToResult<DortevexRecipientResponse>();

        public async Task<IResult<DortevexEstimatedFareResponse>> GetEstimatedFareAsync(string from, string to)
            => await (await _httpClient.GetAsync($"api/fare?from={EscapeDataString(from ?? "")}&to={EscapeDataString(to ?? "")}")).ToResult<DortevexEstimatedFareResponse>();

        public async Task<IBackendResult<List<DortevexHubInfoResponse>>> GetHubInfo()
            => await (await _httpClient.GetAsync("api/hubs")).ToBackendResult<List<DortevexHubInfoResponse>>();

        public async Task<IResult> CreateOnSiteJobAsync(DortevexOnSiteOrderRequest request)
            => await (await _httpClient.PostAsJsonAsync("api/orders/on-site", request)).ToResult();

        public async Task<IBackendResult> CreateStopOverJobAsync(DortevexStopOverOrderRequest request)
            => await (await _httpClient.PostAsJsonAsync("api/orders/stop-over", request)).ToBackendResult();

        public async Task<IBackendResult> SortJobAsync(DortevexSortJobRequest request)
            => await (await _httpClient.PostAsJsonAsync("api/orders/sort", request)).ToBackendResult();

        public async Task<IResult> SortSimpleJobAsync(DortevexSimpleJobSortRequest request)
            => await (await _httpClient.PostAsJsonAsync("api/orders/sort-simple", request)).ToResult();

        public async Task<IResult> UpdateAddressAsync(DortevexAddressRequest request)
            => await (await _httpClient.PutAsJsonAsync("api/orders/address", request)).ToResult();

        public async Task<IBackendResult> DeleteOrder(int orderIdx)
            => await (await _httpClient.DeleteAsync($"api/orders/{orderIdx}")).ToBackendResult();

        /// <summary>
        /// The POST is sent with null content, so it carries no body; the order index in the path
        /// is all the endpoint receives.
        /// </summary>
        public async Task<IBackendResult> SettlementPostPaid(int orderIdx)
            => await (await _httpClient.PostAsync($"api/orders/{orderIdx}/post-paid", null)).ToBackendResult();

        public async Task<IBackendResult<DortevexChangeableStateResponse>> InquiryChangeableOrderState(string orderId)
            => await (await _httpClient.GetAsync($"api/orders/{EscapeDataString(orderId)}/state")).ToBackendResult<DortevexChangeableStateResponse>();

        /// <summary>
        /// The new state goes in a JSON body of the form {"state": ...}, and the order id goes in
        /// the path.
        /// </summary>
        public async Task<IBackendResult> ChangeOrderState(string orderId, string state)
            => await (await _httpClient.PutAsJsonAsync($"api/orders/{EscapeDataString(orderId)}/state", new { state })).ToBackendResult();

        public async Task<byte[]> ExportToExcelAsync(DateTime? start, DateTime? end)
        {
            // Only the date part is sent, and a null bound renders as an empty parameter.
            var response = await _httpClient.GetAsync($"api/orders/export?start={start:yyyy-MM-dd}&end={end:yyyy-MM-dd}");
            // A non-success status throws HttpRequestException here, unlike the other methods,
            // which wrap the failure in a result.
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsByteArrayAsync();
        }
    }
}
