using admin_web.Application.Requests.Urbandelivery;
using admin_web.Application.Responses.UrbanDelivery;
using admin_web.Shared.Wrapper;

namespace admin_web.Client.Infrastructure.Managers.Urbandelivery.Orders
{
    public interface IDortevexOrderManager
    {
        /// <summary>
        /// One page of orders. UnassignedOnly: simple jobs not yet sorted (assigned a delivery); isNoCritic: orders whose
        /// delivery still needs sorting; NoPaging: every match at once. pageNumber is zero-based.
        /// </summary>
        Task<IResult<List<DortevexOrderResponse>>> GetAllAsync(bool? UnassignedOnly = null, bool? NoPaging = null, bool includeDeleted = false,
            int pageNumber = 0, int pageSize = 10, string orderBy = null, string orderDirection = null, string searchString = null, bool isNoCritic = false);

        Task<IResult<DortevexOrderResponse>> GetOrderBySubOrderIdAsync(string subOrderId);

        Task<IResult<List<DortevexMonitoringOrderResponse>>> GetMonitoringAssignWaitOrderAsync(int pageNumber, int pageSize);

        Task<IResult<List<DortevexOrderAddrResponse>>> GetOrderAddrs(string mobilePhone, int limit);

        Task<IResult<DortevexRecipientResponse>> GetRecipientAsync(string mobile_phone);

        Task<IResult<DortevexEstimatedFareResponse>> GetEstimatedFareAsync(string from, string to);

        Task<IBackendResult<List<DortevexHubInfoResponse>>> GetHubInfo();

        Task<IResult> CreateOnSiteJobAsync(DortevexOnSiteOrderRequest request);

        Task<IBackendResult> CreateStopOverJobAsync(DortevexStopOverOrderRequest request);

        Task<IBackendResult> SortJobAsync(DortevexSortJobRequest request);

        Task<IResult> SortSimpleJobAsync(DortevexSimpleJobSortRequest request);

        Task<IResult> UpdateAddressAsync(DortevexAddressRequest request);

        Task<IBackendResult> DeleteOrder(int orderIdx);

        Task<IBackendResult> SettlementPostPaid(int orderIdx);

        Task<IBackendResult<DortevexChangeableStateResponse>> InquiryChangeableOrderState(string orderId);

        Task<IBackendResult> ChangeOrderState(string orderId, string state);

        /// <summary>
        /// An .xlsx of the orders registered from start up to end.
        /// </summary>
        Task<byte[]> ExportToExcelAsync(DateTime? start, DateTime? end);
    }
}
