using admin_web.Application.Requests.Urbandelivery;
using admin_web.Application.Responses.UrbanDelivery;
using admin_web.Shared.Wrapper;

namespace admin_web.Client.Infrastructure.Managers.Urbandelivery.Partners
{
    public interface IDortevexPartnerManager
    {
        /// <summary>
        /// The partners in <paramref name="state"/> (all when null), leaving out those in <paramref name="excludeState"/>.
        /// </summary>
        Task<IResult<List<DortevexPartnerResponse>>> GetAllAsync(string state, string excludeState);

        Task<IResult<DortevexPartnerResponse>> GetAsync(string id);

        Task<IResult> UpdateRiderStateAsync(DortevexRiderStateRequest request);

        Task<IBackendResult> UpdatePartnerInfo(object partnerInfo);

        Task<IBackendResult> DeletePartner(string riderId);
    }
}
