/*
 * Describes the customer, partner (rider), bank account, rider settlement and user point-ledger
 * data the server returns, using the JSON's own snake_case names. The partner type keeps a two-way
 * mapping between its state codes and display texts, so a select can bind to the text while the
 * code is what gets serialized. The settlement detail extends the settlement summary with totals
 * and a per-order history list.
 */
namespace admin_web.Application.Responses.UrbanDelivery
{
    public class DortevexUserResponse
    {
        public int user_idx { get; set; }
        public string user_id { get; set; }
        public string signup_type { get; set; }
        /// <summary>
        /// Unlike the other strings, first_name starts as "" rather than null when the payload
        /// omits it.
        /// </summary>
        public string first_name { get; set; } = "";
        public string email_address { get; set; }
        public string mobile_phone { get; set; }
        public string address { get; set; }
        public string address2 { get; set; }
        public string memo { get; set; }
        public string isdel { get; set; } = "N";
        public DateTime regdt { get; set; }
    }

    public class DortevexPartnerResponse
    {
        /// <summary>
        /// The partner states and the texts the profile's select shows for them.
        /// </summary>
        public static readonly (string State, string Text)[] States =
        {
            ("WAIT_INFO", "상세정보입력대기"), ("WAIT_APPROVAL", "가입승인대기"), ("APPROVED", "가입승인"),
        };

        /// <summary>
        /// The partner type doubles as the rider record inside orders, sub-orders and settlements.
        /// </summary>
        public int rider_idx { get; set; }
        public string rider_id { get; set; }
        public string first_name { get; set; }
        public string email_address { get; set; }
        public string mobile_phone { get; set; }
        public string address { get; set; }
        public string address2 { get; set; }
        public string memo { get; set; }
        public string isdel { get; set; } = "N";
        public DateTime regdt { get; set; }
        /// <summary>
        /// This holds the raw code, normally one of States, but any other string is kept as sent.
        /// </summary>
        public string state { get; set; }
        public string pp_img { get; set; }
        public string id_img { get; set; }
        public string agree1 { get; set; }
        public string agree2 { get; set; }
        public string agree3 { get; set; }
        public string agree4 { get; set; }
        public string agree5 { get; set; }
        public string agree6 { get; set; }
        public string agree7 { get; set; }

        /// <summary>
        /// The text of <see cref="state"/>; setting a text sets the state it stands for.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public string PartnerStateText
        {
            // The lookup falls back as OrderStates does: an unknown code is shown as it is.
            // Because the property is JsonIgnore, only state travels over the wire.
            get => States.FirstOrDefault(m => m.State == state).Text ?? state;
            // A known text maps back to its code, so setting "가입승인" stores "APPROVED". A text not
            // in States is stored as the state itself, so round-tripping an unknown code through
            // the getter and setter leaves it unchanged.
            set => state = States.FirstOrDefault(m => m.Text == value).State ?? value;
        }
    }

    public class DortevexBankInfoResponse
    {
        public string bank_name { get; set; }
        public string account_number { get; set; }
        public string account_holder_name { get; set; }
    }

    public class DortevexSettlementRiderCashResponse
    {
        public int idx { get; set; }
        /// <summary>
        /// PartnerInfo starts as an empty object, but BankInfo stays null unless the server sends
        /// it.
        /// </summary>
        public DortevexPartnerResponse PartnerInfo { get; set; } = new();
        public DortevexBankInfoResponse BankInfo { get; set; }
        public DateTime start_date { get; set; }
        public DateTime end_date { get; set; }
        public int profit { get; set; }
        public bool status { get; set; }
        public string memo { get; set; }
    }

    /// <summary>
    /// The detail reuses every summary field, so one settlement can be shown in a list and then in
    /// full with the same members.
    /// </summary>
    public class DortevexSettlementRiderCashDetailResponse : DortevexSettlementRiderCashResponse
    {
        public int delivery_count { get; set; }
        public int working_days { get; set; }
        public int revenue { get; set; }
        public int tax { get; set; }
        public int commision { get; set; }
        /// <summary>
        /// The list starts empty, so a settlement without history can be enumerated without a null
        /// check.
        /// </summary>
        public List<DortevexSettlementRiderCashHistoryResponse> settlementHistories { get; set; } = new();
    }

    public class DortevexSettlementRiderCashHistoryResponse
    {
        public string order_id { get; set; }
        public DateTime? pickup_time { get; set; }
        public DateTime? delivery_time { get; set; }
        public int order_price { get; set; }
        public int incentive { get; set; }
        public int commision { get; set; }
        /// <summary>
        /// This is nullable, unlike the other amounts, so a history row may lack it.
        /// </summary>
        public int? amount { get; set; }
    }

    public class DortevexSettlementUserPointResponse
    {
        public DateTime create_date { get; set; }
        public string settlement_type { get; set; }
        public int? order_idx { get; set; }
        public int? transaction_idx { get; set; }
        /// <summary>
        /// change_amount is the signed change, and balance is the point total after it.
        /// </summary>
        public int change_amount { get; set; }
        public int balance { get; set; }
        public string memo { get; set; }
    }
}
