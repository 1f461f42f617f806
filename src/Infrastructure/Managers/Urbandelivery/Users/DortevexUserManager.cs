/*
 * Calls the user endpoints of the admin API: list all users, read one by id, search by keyword
 * with a result limit, update, and delete. Each method sends one request on the injected
 * HttpClient and converts the response with ToResult or ToBackendResult. Ids and keywords are
 * escaped with Uri.EscapeDataString before they enter the path or query.
 */
using System.Net.Http.Json;
using admin_web.Application.Responses.UrbanDelivery;
using admin_web.Client.Infrastructure.Extensions;
using admin_web.Shared.Wrapper;
using static System.Uri;

namespace admin_web.Client.Infrastructure.Managers.Urbandelivery.Users
{
    public class DortevexUserManager : IDortevexUserManager
    {
        private readonly HttpClient _httpClient;

        public DortevexUserManager(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<IResult<List<DortevexUserResponse>>> GetAllAsync()
            => await (await _httpClient.GetAsync("api/users")).ToResult<List<DortevexUserResponse>>();

        public async Task<IResult<DortevexUserResponse>> GetAsync(string id)
            => await (await _httpClient.GetAsync($"api/users/{EscapeDataString(id)}")).ToResult<DortevexUserResponse>();

        public async Task<IResult<List<DortevexUserResponse>>> GetSearchUserAsync(string keyword, int limit)
            => await (await _httpClient.GetAsync($"api/users/search?keyword={EscapeDataString(keyword)}&limit={limit}")).ToResult<List<DortevexUserResponse>>();

        public async Task<IBackendResult> UpdateUserInfo(object userInfo)
            => await (await _httpClient.PutAsJsonAsync("api/users", userInfo)).ToBackendResult();

        public async Task<IBackendResult> DeleteUser(string userId)
            => await (await _httpClient.DeleteAsync($"api/users/{EscapeDataString(userId)}")).ToBackendResult();
    }
}
