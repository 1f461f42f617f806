// Part of the stand-in for the admin API server: the in-memory store, seeded from seed.json at start.
using System.Text.Json;
using System.Text.Json.Serialization;
using admin_web.Application.Responses.UrbanDelivery;

namespace AdminServer
{
    /// <summary>
    /// An order as the store keeps it: the answer the client reads, and whether its delivery still needs sorting.
    /// </summary>
    public class OrderRecord : DortevexOrderResponse
    {
        public bool needs_sorting { get; set; }
    }

    public class Place
    {
        public string PlaceName { get; set; }
        public string Address { get; set; }
        public string LotAddress1 { get; set; }
        public string LotAddress2 { get; set; }
        public string LotAddress3 { get; set; }
        public decimal Lat { get; set; }
        public decimal Lng { get; set; }
    }

    public class HubInfo : DortevexHubInfoResponse
    {
        public decimal lat { get; set; }
        public decimal lng { get; set; }
    }

    public class Recipient : DortevexRecipientResponse
    {
        public string mobile_phone { get; set; }
    }

    public class Delivery
    {
        public string sub_order_id { get; set; }
        public DateTime? pickup_time { get; set; }
        public DateTime? delivery_time { get; set; }
        public int order_price { get; set; }
        public int incentive { get; set; }
    }

    public class Settlement
    {
        public int idx { get; set; }
        public int rider_idx { get; set; }
        public DortevexBankInfoResponse BankInfo { get; set; }
        public DateTime start_date { get; set; }
        public DateTime end_date { get; set; }
        public bool status { get; set; }
        public string memo { get; set; }
        public List<Delivery> deliveries { get; set; } = new();
    }

    public class UserPoint : DortevexSettlementUserPointResponse
    {
        public int user_idx { get; set; }
    }

    public class Store
    {
        public DateTime base_date { get; set; }
        public List<DortevexUserResponse> users { get; set; } = new();
        public List<DortevexPartnerResponse> partners { get; set; } = new();
        public List<OrderRecord> orders { get; set; } = new();
        public List<Place> places { get; set; } = new();
        public List<HubInfo> hubs { get; set; } = new();
        public List<Recipient> recipients { get; set; } = new();
        public List<Settlement> settlements { get; set; } = new();
        public List<UserPoint> points { get; set; } = new();

        /// <summary>
        /// The place the address service knows at this address, or null.
        /// </summary>
        public Place PlaceAt(string address) => places.FirstOrDefault(p => p.Address == address);

        /// <summary>
        /// Reads the seed; every date in it moves by the days from its base_date to today, so the seed stays current.
        /// </summary>
        public static Store Load(string path)
        {
            var json = File.ReadAllText(path);
            var baseDate = JsonDocument.Parse(json).RootElement.GetProperty("base_date").GetDateTime();
            var options = new JsonSerializerOptions(JsonSerializerDefaults.Web);
            options.Converters.Add(new ShiftedDateConverter(DateTime.Today - baseDate.Date));
            return JsonSerializer.Deserialize<Store>(json, options);
        }

        private class ShiftedDateConverter : JsonConverter<DateTime>
        {
            private readonly TimeSpan _shift;

            public ShiftedDateConverter(TimeSpan shift) => _shift = shift;

            public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => reader.GetDateTime() + _shift;

            public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options) => writer.WriteStringValue(value - _shift);
        }
    }
}
