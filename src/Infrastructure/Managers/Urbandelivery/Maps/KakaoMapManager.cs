/*
 * Looks up addresses through the server's address endpoints: a keyword search and a road-to-lot
 * address conversion. Both calls escape their input into the query string.
 */
using System.Net.Http.Json;
using static System.Uri;

namespace admin_web.Client.Infrastructure.Managers.Urbandelivery.Maps
{
    public class KakaoMapManager : IKakaoMapManager
    {
        private readonly HttpClient _httpClient;

        public KakaoMapManager(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<List<KakaoKeywordResult>> Search(string keyword)
        {
            // A blank or whitespace keyword returns an empty list without calling the server.
            if (string.IsNullOrWhiteSpace(keyword)) return new();
            // GetFromJsonAsync throws on a non-success status instead of returning an error
            // result.
            return await _httpClient.GetFromJsonAsync<List<KakaoKeywordResult>>($"api/address/search?keyword={EscapeDataString(keyword)}");
        }

        /// <summary>
        /// A null road address is sent as an empty parameter instead of failing in
        /// EscapeDataString.
        /// </summary>
        public async Task<KakaoLotAddrResult> RoadAddrToLotAddr(string roadAddress)
            => await _httpClient.GetFromJsonAsync<KakaoLotAddrResult>($"api/address/lot?address={EscapeDataString(roadAddress ?? "")}");
    }
}
