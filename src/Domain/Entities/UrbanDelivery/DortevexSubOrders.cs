/*
 * Describes the sub-order that is nested in an order response, with its own camelCase fees,
 * status, URLs and timing. It reuses the order's address and partner response types for its
 * pickup, delivery and rider. The file also holds the dashboard's set of counters.
 */
using admin_web.Application.Responses.UrbanDelivery;

namespace admin_web.Domain.Entities.UrbanDelivery
{
    public class DortevexSubOrders
    {
        public string subOrderId { get; set; }
        public string subOrderType { get; set; }
        public string status { get; set; }
        public int feeInit { get; set; }
        public int feeApproval { get; set; }
        public DortevexOrderAddrResponse PickAddrEntity { get; set; }
        public DortevexOrderAddrResponse DeliveryAddrEntity { get; set; }
        public DortevexPartnerResponse PartnerEntity { get; set; }
        /// <summary>
        /// The three times are nullable, so any of them can be absent for a given sub-order.
        /// </summary>
        public DateTime? matchingTime { get; set; }
        public DateTime? pickupTime { get; set; }
        public DateTime? deliveryTime { get; set; }
        public string pickupUrl { get; set; }
        public string deliveryUrl { get; set; }
    }

    /// <summary>
    /// The dashboard's counts, pushed by the server's hub and kept in local storage.
    /// </summary>
    public class DortevexDashboardModel
    {
        public int TotalOrderCount { get; set; }
        /// <summary>
        /// This is kept as a string as received, not parsed into a date, unlike the other times in
        /// these models.
        /// </summary>
        public string TotalUnsortedRecentTime { get; set; }
        public int TodayOrderCount { get; set; }
        public int TotalUnsortedCount { get; set; }
        public int TodayCreatedOrderCount { get; set; }
        public int TodayWaitPartnerCount { get; set; }
        public int TodayWaitPickupCount { get; set; }
        public int TodayWaitDeliveryCount { get; set; }
        public int TodayCompletedOrderCount { get; set; }
    }
}
