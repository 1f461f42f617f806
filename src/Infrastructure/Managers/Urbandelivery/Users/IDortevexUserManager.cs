using admin_web.Application.Responses.UrbanDelivery;
using admin_web.Shared.Wrapper;

namespace admin_web.Client.Infrastructure.Managers.Urbandelivery.Users
{
    public interface IDortevexUserManager
    {
        Task<IResult<List<DortevexUserResponse>>> GetAllAsync();

        Task<IResult<DortevexUserResponse>> GetAsync(string id);

        /// <summary>
        /// At most <paramref name="limit"/> users whose name or phone contains <paramref name="keyword"/>.
        /// </summary>
        Task<IResult<List<DortevexUserResponse>>> GetSearchUserAsync(string keyword, int limit);

        Task<IBackendResult> UpdateUserInfo(object userInfo);

        Task<IBackendResult> DeleteUser(string userId);
    }
}
