/*
 * Defines the request bodies the admin client sends for urban-delivery orders, rider state, rider
 * settlements and user points, together with the FluentValidation validators that check them
 * before sending. The validators only require names, phones and main addresses to be present, plus
 * a non-zero point amount. Coordinates, prices, ids and lot addresses are never checked. The
 * address-change request nests a pickup item and a delivery item, and each is checked by the item
 * validator. The stop-over request inherits every on-site field, and a generic validator lets both
 * requests share the same six rules.
 */
using FluentValidation;

namespace admin_web.Application.Requests.Urbandelivery
{
    public class DortevexAddressRequest
    {
        public int OrderId { get; set; }
        /// <summary>
        /// Both items start as empty objects, so the nested item validator runs on them and reports
        /// the missing name, phone and address. FluentValidation skips a child validator when the
        /// property is null, so a caller that sets either item to null also skips that item's
        /// checks.
        /// </summary>
        public DortevexAddressItem Pickup { get; set; } = new();
        public DortevexAddressItem Delivery { get; set; } = new();
    }

    public class DortevexAddressItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public string Address { get; set; }
        public string Address2 { get; set; }
        public string LotAddress1 { get; set; }
        public string LotAddress2 { get; set; }
        public string LotAddress3 { get; set; }
    }

    public class DortevexSortJobRequest
    {
        public int OrderIdx { get; set; }
        public string DeliveryName { get; set; }
        public string DeliveryPhone { get; set; }
        public string DeliveryAddr { get; set; }
        public string DeliveryAddr2 { get; set; }
        public string DeliveryLotAddr1 { get; set; }
        public string DeliveryLotAddr2 { get; set; }
        public string DeliveryLotAddr3 { get; set; }
        /// <summary>
        /// These are non-nullable decimals, so they are 0 when the form never set them, and no
        /// validator rejects 0.
        /// </summary>
        public decimal DeliveryLat { get; set; }
        public decimal DeliveryLng { get; set; }
        public string DeliveryCompany { get; set; }
        public string DeliveryJob { get; set; }
        public string DeliveryAlias { get; set; }
    }

    public class DortevexSimpleJobSortRequest
    {
        public int OrderId { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public string GoodsType { get; set; }
        public string GoodsText { get; set; }
        /// <summary>
        /// This is nullable, unlike Price, so "no goods value" can be sent apart from a value of 0.
        /// </summary>
        public int? GoodsValue { get; set; }
        public string DeliveryMessage { get; set; }
        public string Address { get; set; }
        public string Address2 { get; set; }
        public string LotAddress1 { get; set; }
        public string LotAddress2 { get; set; }
        public string LotAddress3 { get; set; }
        public decimal Lat { get; set; }
        public decimal Lng { get; set; }
        public string Company { get; set; }
        public string Job { get; set; }
        public string Memo { get; set; }
        public int Price { get; set; }
    }

    public class DortevexOnSiteOrderRequest
    {
        public int UserIdx { get; set; }
        public string PickupName { get; set; }
        public string PickupPhone { get; set; }
        public string PickupAddr { get; set; }
        public string PickupAddr2 { get; set; }
        public string PickupLotAddr1 { get; set; }
        public string PickupLotAddr2 { get; set; }
        public string PickupLotAddr3 { get; set; }
        public decimal PickupLat { get; set; }
        public decimal PickupLng { get; set; }
        public string DeliveryName { get; set; }
        public string DeliveryPhone { get; set; }
        public string DeliveryAddr { get; set; }
        public string DeliveryAddr2 { get; set; }
        public string DeliveryLotAddr1 { get; set; }
        public string DeliveryLotAddr2 { get; set; }
        public string DeliveryLotAddr3 { get; set; }
        public decimal DeliveryLat { get; set; }
        public decimal DeliveryLng { get; set; }
        public int Price { get; set; }
    }

    /// <summary>
    /// It carries every pickup, delivery and price field of the on-site request and adds only Via,
    /// so the same validator rules apply to it.
    /// </summary>
    public class DortevexStopOverOrderRequest : DortevexOnSiteOrderRequest
    {
        /// <summary>
        /// The hub the order passes through, or null for a direct pickup → delivery.
        /// </summary>
        public string Via { get; set; }
    }

    public class DortevexRiderStateRequest
    {
        public int RiderIdx { get; set; }
        public string State { get; set; }
    }

    public class DortevexRiderSettlementRequest
    {
        public int Idx { get; set; }
        public string Name { get; set; }
        public string BankName { get; set; }
        public string AccountNo { get; set; }
        public int Amount { get; set; }
        public string Memo { get; set; }
    }

    public class DortevexChargerUserPointRequest
    {
        public int UserIdx { get; set; }
        public int Amount { get; set; }
        public string Memo { get; set; }
    }

    /// <summary>
    /// Only these three fields are required; Address2 and the three lot-address lines may be empty.
    /// </summary>
    public class DortevexAddressItemValidator : AbstractValidator<DortevexAddressItem>
    {
        public DortevexAddressItemValidator()
        {
            RuleFor(m => m.Name).NotEmpty();
            RuleFor(m => m.Phone).NotEmpty();
            RuleFor(m => m.Address).NotEmpty();
        }
    }

    public class DortevexAddressRequestValidator : AbstractValidator<DortevexAddressRequest>
    {
        public DortevexAddressRequestValidator()
        {
            // SetValidator runs the item rules on the nested object and reports failures under the
            // Pickup or Delivery property path.
            RuleFor(m => m.Pickup).SetValidator(new DortevexAddressItemValidator());
            RuleFor(m => m.Delivery).SetValidator(new DortevexAddressItemValidator());
        }
    }

    public class DortevexSortJobRequestValidator : AbstractValidator<DortevexSortJobRequest>
    {
        public DortevexSortJobRequestValidator()
        {
            RuleFor(m => m.DeliveryName).NotEmpty();
            RuleFor(m => m.DeliveryPhone).NotEmpty();
            RuleFor(m => m.DeliveryAddr).NotEmpty();
        }
    }

    public class DortevexSimpleJobSortRequestValidator : AbstractValidator<DortevexSimpleJobSortRequest>
    {
        public DortevexSimpleJobSortRequestValidator()
        {
            RuleFor(m => m.Name).NotEmpty();
            RuleFor(m => m.Phone).NotEmpty();
            RuleFor(m => m.Address).NotEmpty();
        }
    }

    /// <summary>
    /// The class is generic over T, constrained to the on-site request, so a derived request type
    /// gets these rules against its inherited members without copying them.
    /// </summary>
    public class DortevexOnSiteOrderRequestValidator<T> : AbstractValidator<T> where T : DortevexOnSiteOrderRequest
    {
        public DortevexOnSiteOrderRequestValidator()
        {
            RuleFor(m => m.PickupName).NotEmpty();
            RuleFor(m => m.PickupPhone).NotEmpty();
            RuleFor(m => m.PickupAddr).NotEmpty();
            RuleFor(m => m.DeliveryName).NotEmpty();
            RuleFor(m => m.DeliveryPhone).NotEmpty();
            RuleFor(m => m.DeliveryAddr).NotEmpty();
        }
    }

    /// <summary>
    /// This closes the generic validator for plain on-site orders.
    /// </summary>
    public class DortevexOnSiteOrderValidator : DortevexOnSiteOrderRequestValidator<DortevexOnSiteOrderRequest> { }

    /// <summary>
    /// This closes the generic validator for stop-over orders; it checks the same six fields and
    /// adds no rule for Via.
    /// </summary>
    public class DortevexStopOverOrderValidator : DortevexOnSiteOrderRequestValidator<DortevexStopOverOrderRequest> { }

    public class DortevexRiderSettlementRequestValidator : AbstractValidator<DortevexRiderSettlementRequest>
    {
        public DortevexRiderSettlementRequestValidator()
        {
            RuleFor(m => m.Name).NotEmpty();
            RuleFor(m => m.BankName).NotEmpty();
            RuleFor(m => m.AccountNo).NotEmpty();
        }
    }

    public class DortevexChargerUserPointRequestValidator : AbstractValidator<DortevexChargerUserPointRequest>
    {
        public DortevexChargerUserPointRequestValidator()
        {
            // Any non-zero amount passes, negative values included; the user index and memo are
            // not checked.
            RuleFor(m => m.Amount).NotEqual(0);
        }
    }
}
