/*
 * Declares the settlement calls the admin client makes: rider cash settlements by period, one
 * settlement's detail and its update, and a user's point history and charging.
 */
using admin_web.Application.Requests.Urbandelivery;
using admin_web.Application.Responses.UrbanDelivery;
using admin_web.Shared.Wrapper;

namespace admin_web.Client.Infrastructure.Managers.Urbandelivery.Settlement
{
    public interface IDortevexSettlementManager
    {
        /// <summary>
        /// The rider settlements whose period ends from <paramref name="start"/> to <paramref name="end"/>.
        /// </summary>
        Task<IResult<List<DortevexSettlementRiderCashResponse>>> GetRiderCashSettlement(DateTime start, DateTime end);

        Task<IResult<DortevexSettlementRiderCashDetailResponse>> GetRiderCashSettlementDetail(int idx);

        Task<IResult> UpdateRiderCashSettlement(DortevexRiderSettlementRequest request);

        Task<IResult<List<DortevexSettlementUserPointResponse>>> GetUserPoint(string userIdx);

        /// <summary>
        /// Returns IBackendResult rather than IResult, so callers read its outcome through that
        /// other wrapper.
        /// </summary>
        Task<IBackendResult> ChargeUserPoint(DortevexChargerUserPointRequest request);
    }
}
