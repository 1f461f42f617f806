/*
 * Describes the order data the server returns. The snake_case property names match the JSON field
 * names. One order gathers its user, pickup and delivery addresses, partner, packing, detail,
 * extra info and sub-orders. A few members exist only for display: a status label, a formatted
 * pickup-to-delivery time span and a row-expansion flag. OrderStates maps state codes to Korean
 * labels, and a code not in the table is shown as it is.
 */
using admin_web.Domain.Entities.UrbanDelivery;

namespace admin_web.Application.Responses.UrbanDelivery
{
    public class DortevexOrderResponse
    {
        public int order_idx { get; set; }
        public string order_id { get; set; }
        public DateTime regdt { get; set; }
        public string order_type { get; set; }
        public string order_status { get; set; }
        /// <summary>
        /// The flag is a string "N"/"Y"-style value rather than a bool, and it starts as "N" when
        /// the payload omits it.
        /// </summary>
        public string isdel { get; set; } = "N";
        public string memo { get; set; }
        public int total_price { get; set; }
        public int rider_price { get; set; }
        public int rider_commision { get; set; }
        public int feeCorp { get; set; }
        public int feeDelivery { get; set; }
        public string payment_method { get; set; }
        public bool isPostPaid { get; set; }
        public bool isSettlement { get; set; }
        /// <summary>
        /// User, Packing, Detail and additional_info start as empty objects, so readers can reach
        /// their members when the payload omits them. PickAddr, DeliveryAddr, Partner and SubOrders
        /// stay null unless the server sends them.
        /// </summary>
        public DortevexUserResponse User { get; set; } = new();
        public DortevexOrderAddrResponse PickAddr { get; set; }
        public DortevexOrderAddrResponse DeliveryAddr { get; set; }
        public DortevexPartnerResponse Partner { get; set; }
        public DortevexOrderPackingResponse Packing { get; set; } = new();
        public DortevexOrderDetailResponse Detail { get; set; } = new();
        public DortevexOrderAdditionalInfo additional_info { get; set; } = new();
        public List<DortevexSubOrders> SubOrders { get; set; }

        /// <summary>
        /// Row state of the order tables (상세/접기); not sent by the server.
        /// </summary>
        public bool ShowDetails { get; set; }

        /// <summary>
        /// A code missing from OrderStates comes back unchanged, so the label is never replaced by
        /// an empty string.
        /// </summary>
        public string OrderStatusText => OrderStates.Text(order_status);

        /// <summary>
        /// Detail?. yields a null DateTime? when Detail or a time is missing, and a null value
        /// renders as empty text, so an order with neither time shows just " ~ ".
        /// </summary>
        public string PickupDeliveryTime => $"{Detail?.pickup_time:yy/MM/dd HH:mm} ~ {Detail?.delivery_time:yy/MM/dd HH:mm}";
    }

    public class DortevexOrderPackingResponse
    {
        public string text { get; set; }
        public string ptype { get; set; }
        public int? value { get; set; }
    }

    public class DortevexOrderDetailResponse
    {
        public string memo { get; set; }
        public string pickup_url { get; set; }
        public string delivery_url { get; set; }
        public DateTime? pickup_time { get; set; }
        public DateTime? delivery_time { get; set; }
    }

    public class DortevexOrderAdditionalInfo
    {
        public int? sorter_address_idx { get; set; }
    }

    public class DortevexOrderAddrResponse
    {
        public int addr_idx { get; set; }
        public string first_name { get; set; }
        public string mobile_phone { get; set; }
        public string address { get; set; }
        public string address2 { get; set; }
        public string lot_address_1 { get; set; }
        public string lot_address_2 { get; set; }
        public string lot_address_3 { get; set; }
        /// <summary>
        /// These are nullable here, whereas the request types use plain decimals that default to 0.
        /// </summary>
        public decimal? lat { get; set; }
        public decimal? lng { get; set; }
    }

    public class DortevexMonitoringOrderResponse
    {
        public int Index { get; set; }
        public int order_idx { get; set; }
        public string order_id { get; set; }
        public DateTime regdt { get; set; }
        public DortevexOrderAddrResponse PickAddr { get; set; }
        public DortevexOrderAddrResponse DeliveryAddr { get; set; }
    }

    public class DortevexChangeableStateResponse
    {
        public string current_state { get; set; }
        /// <summary>
        /// These are the states the server allows from current_state; they are used with
        /// InquiryChangeableOrderState and ChangeOrderState.
        /// </summary>
        public string[] changeable_state { get; set; }
    }

    public class DortevexRecipientResponse
    {
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string LotAddress1 { get; set; }
        public string LotAddress2 { get; set; }
        public string LotAddress3 { get; set; }
        public string Company { get; set; }
        public string Job { get; set; }
        public string Memo { get; set; }
    }

    public class DortevexHubInfoResponse
    {
        public string hubId { get; set; }
        public string hubName { get; set; }
        public string address { get; set; }
    }

    public class DortevexEstimatedFareResponse
    {
        /// <summary>
        /// Every figure is nullable, so a route without a walking or transit leg can leave its
        /// parts unset.
        /// </summary>
        public double? walk_distance { get; set; }
        public int? walk_time { get; set; }
        public double? transit_distance { get; set; }
        public int? transit_time { get; set; }
        public int? fare_basic { get; set; }
        public int? fare_walk { get; set; }
        public int? fare_time { get; set; }
        public int? fare_transitfee { get; set; }
        public int? total_time { get; set; }
        public int? fare_total { get; set; }

        /// <summary>
        /// A JSON array of strings (the fare page deserializes it).
        /// </summary>
        public string guide { get; set; }
    }

    /// <summary>
    /// The order states, in the order the detail dialog's chips show them, with their Korean names.
    /// </summary>
    public static class OrderStates
    {
        /// <summary>
        /// The tuple order fixes the chip order; each State value is the exact code compared in
        /// Text.
        /// </summary>
        public static readonly (string State, string Text)[] All =
        {
            ("CreateRequest", "주문생성"), ("CreateSimpleOrder", "주문생성(심플)"), ("PayInprogress", "결재대기중"),
            ("PayCompleted", "배송원할당중"), ("WaitPickup", "픽업중"), ("WaitDelivery", "배송중"),
            ("Complete", "배송완료"), ("CancelRequest", "취소요청"), ("Canceled", "취소"),
        };

        /// <summary>
        /// FirstOrDefault on a tuple array returns (null, null) when nothing matches, so Text is
        /// null and ?? falls back to the input: "Complete" gives "배송완료", "Foo" gives "Foo", and a
        /// null state gives null.
        /// </summary>
        public static string Text(string state) => All.FirstOrDefault(m => m.State == state).Text ?? state;
    }
}
