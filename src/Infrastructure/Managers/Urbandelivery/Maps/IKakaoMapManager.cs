namespace admin_web.Client.Infrastructure.Managers.Urbandelivery.Maps
{
    /// <summary>
    /// The address search service: places by keyword, and the lot address of a road address.
    /// </summary>
    public interface IKakaoMapManager
    {
        Task<List<KakaoKeywordResult>> Search(string keyword);

        /// <summary>
        /// Throws when the service does not know the address.
        /// </summary>
        Task<KakaoLotAddrResult> RoadAddrToLotAddr(string roadAddress);
    }

    public class KakaoKeywordResult
    {
        public string PlaceName { get; set; }
        public string Address { get; set; }
        public decimal Lat { get; set; }
        public decimal Lng { get; set; }
    }

    public class KakaoLotAddrResult
    {
        public string AddrDepth1 { get; set; }
        public string AddrDepth2 { get; set; }
        public string AddrDepth3 { get; set; }
    }
}
