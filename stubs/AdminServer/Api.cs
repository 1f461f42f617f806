// Part of the stand-in for the admin API server: its endpoints. Every answer is computed from the store and the request.
using System.Text.Json;
using admin_web.Application.Requests.Urbandelivery;
using admin_web.Application.Responses.UrbanDelivery;
using admin_web.Domain.Entities.UrbanDelivery;
using admin_web.Shared.Wrapper;
using ClosedXML.Excel;
using IResult = Microsoft.AspNetCore.Http.IResult;
using Microsoft.AspNetCore.SignalR;

namespace AdminServer
{
    public static class Api
    {
        /// <summary>
        /// count defaults to 0, so the list answers built without one (addresses, partners, users,
        /// user search, points, settlements) report Count 0 in this stub rather than the total of
        /// matching rows that IResult.Count describes.
        /// </summary>
        private static IResult Ok<T>(T data, int count = 0) => Results.Json(Result<T>.Success(data, count));

        private static IResult Fail(string message, int status = 400) => Results.Json(Result.Fail(message), statusCode: status);

        private static IResult Backend<T>(T data) => Results.Json(new BackendResult<T> { success = true, statusCode = 200, data = data });

        private static IResult BackendFail(string message, int status = 400) => Results.Text(message, statusCode: status);

        private static bool Has(string value, string search) => value?.Contains(search, StringComparison.OrdinalIgnoreCase) == true;

        private static bool Matches(DortevexOrderAddrResponse a, string s) => a != null && (Has(a.first_name, s) || Has(a.mobile_phone, s) || Has(a.address, s) || Has(a.address2, s) || Has(a.lot_address_3, s));

        private static DortevexOrderAddrResponse Address(string name, string phone, string address, string address2, string lot1, string lot2, string lot3, decimal lat, decimal lng)
            => new() { first_name = name, mobile_phone = phone, address = address, address2 = address2, lot_address_1 = lot1, lot_address_2 = lot2, lot_address_3 = lot3, lat = lat, lng = lng };

        public static void MapApi(this WebApplication app)
        {
            var config = app.Configuration;
            var commissionRate = config.GetValue<double>("Rates:Commission");
            var taxRate = config.GetValue<double>("Rates:Tax");

            app.MapPost("/api/identity/token", (LoginRequest login) =>
                login.email == config["StaffAccount:Email"] && login.password == config["StaffAccount:Password"]
                    ? Ok(Rules.Token(login.email, config["StaffAccount:Name"], config["Token:Key"], config.GetValue<int>("Token:Hours")))
                    : Fail("이메일 또는 비밀번호가 올바르지 않습니다.", 401));

            // Orders
            app.MapGet("/api/orders", (Store store, bool unassignedOnly, bool noPaging, bool includeDeleted, int pageNumber, int pageSize,
                string orderBy, string orderDirection, string searchString, bool isNoCritic) =>
            {
                lock (store)
                {
                    var query = store.orders.Where(o => (o.isdel == "Y") == includeDeleted);
                    query = unassignedOnly
                        ? query.Where(o => o.order_type == "Simple" && o.needs_sorting)
                        : isNoCritic
                            ? query.Where(o => o.order_type != "Simple" && o.needs_sorting)
                            : query.Where(o => !(o.order_type == "Simple" && o.needs_sorting));
                    if (!string.IsNullOrWhiteSpace(searchString))
                    {
                        query = query.Where(o => Has(o.order_id, searchString) || Has(o.User?.first_name, searchString) || Has(o.User?.mobile_phone, searchString)
                            || Matches(o.PickAddr, searchString) || Matches(o.DeliveryAddr, searchString));
                    }
                    query = orderBy switch
                    {
                        "order_id" => orderDirection == "asc" ? query.OrderBy(o => o.order_id) : query.OrderByDescending(o => o.order_id),
                        _ => orderDirection == "asc" ? query.OrderBy(o => o.regdt) : query.OrderByDescending(o => o.regdt),
                    };
                    var all = query.ToList();
                    var page = noPaging ? all : all.Skip(pageNumber * pageSize).Take(pageSize).ToList();
                    return Ok(page.Cast<DortevexOrderResponse>().ToList(), all.Count);
                }
            });

            app.MapGet("/api/orders/by-sub-order/{subOrderId}", (Store store, string subOrderId) =>
            {
                lock (store)
                {
                    var order = store.orders.FirstOrDefault(o => o.SubOrders?.Any(s => s.subOrderId == subOrderId) == true);
                    return order == null ? Fail($"주문을 찾을 수 없습니다: {subOrderId}", 404) : Ok<DortevexOrderResponse>(order);
                }
            });

            app.MapGet("/api/monitoring/assign-wait", (Store store, int pageNumber, int pageSize) =>
            {
                lock (store)
                {
                    var waiting = store.orders.Where(o => o.isdel != "Y" && o.order_status == "PayCompleted").OrderBy(o => o.regdt).ToList();
                    var page = waiting.Skip(pageNumber * pageSize).Take(pageSize).Select((o, i) => new DortevexMonitoringOrderResponse
                    {
                        Index = pageNumber * pageSize + i + 1, order_idx = o.order_idx, order_id = o.order_id, regdt = o.regdt,
                        PickAddr = o.PickAddr, DeliveryAddr = o.DeliveryAddr,
                    }).ToList();
                    return Ok(page, waiting.Count);
                }
            });

            app.MapGet("/api/orders/addrs", (Store store, string mobilePhone, int limit) =>
            {
                lock (store)
                {
                    var addrs = store.orders.OrderByDescending(o => o.regdt).SelectMany(o => new[] { o.PickAddr, o.DeliveryAddr })
                        .Where(a => a?.address != null && Has(a.mobile_phone, mobilePhone))
                        .DistinctBy(a => (a.mobile_phone, a.first_name, a.address, a.address2)).Take(limit).ToList();
                    return Ok(addrs);
                }
            });

            app.MapGet("/api/recipients/{phone}", (Store store, string phone) =>
            {
                lock (store)
                {
                    var recipient = store.recipients.FirstOrDefault(r => r.mobile_phone == phone);
                    return recipient == null ? Fail($"수취인 정보가 없습니다: {phone}", 404) : Ok<DortevexRecipientResponse>(recipient);
                }
            });

            app.MapGet("/api/fare", (Store store, string from, string to) =>
            {
                lock (store)
                {
                    var source = store.PlaceAt(from);
                    var dest = store.PlaceAt(to);
                    return source == null || dest == null ? Fail("주소를 찾을 수 없습니다.", 404) : Ok(Rules.Fare(source, dest));
                }
            });

            app.MapGet("/api/hubs", (Store store) => { lock (store) return Backend(store.hubs.Cast<DortevexHubInfoResponse>().ToList()); });

            app.MapPost("/api/orders/on-site", async (Store store, IHubContext<DashboardHub> hub, DortevexOnSiteOrderRequest request) =>
            {
                lock (store)
                {
                    var error = Refusal(store, request);
                    if (error != null) return Fail(error);
                    var order = NewOrder(store, request, "OnSite", commissionRate);
                    store.orders.Add(order);
                }
                await DashboardHub.Notify(hub, store);
                return Results.Json(Result.Success("주문이 생성되었습니다."));
            });

            app.MapPost("/api/orders/stop-over", async (Store store, IHubContext<DashboardHub> hub, DortevexStopOverOrderRequest request) =>
            {
                OrderRecord order;
                lock (store)
                {
                    var error = Refusal(store, request);
                    var via = request.Via == null ? null : store.hubs.FirstOrDefault(h => h.hubId == request.Via);
                    if (error == null && request.Via != null && via == null) error = $"허브를 찾을 수 없습니다: {request.Via}";
                    if (error != null) return BackendFail(error);
                    order = NewOrder(store, request, "StopOver", commissionRate);
                    order.feeCorp = order.rider_commision;
                    order.feeDelivery = order.rider_price;
                    var stops = via == null
                        ? new[] { order.PickAddr, order.DeliveryAddr }
                        : new[] { order.PickAddr, Address(via.hubName, null, via.address, null, null, null, null, via.lat, via.lng), order.DeliveryAddr };
                    var legs = stops.Length - 1;
                    order.SubOrders = Enumerable.Range(0, legs).Select(i => new DortevexSubOrders
                    {
                        subOrderId = $"{order.order_id}-{i + 1}", subOrderType = via == null ? "직송" : i == 0 ? "집하" : "배송",
                        status = order.order_status, PickAddrEntity = stops[i], DeliveryAddrEntity = stops[i + 1],
                        feeInit = order.feeDelivery / legs, feeApproval = order.feeDelivery / legs,
                    }).ToList();
                    store.orders.Add(order);
                }
                await DashboardHub.Notify(hub, store);
                return Backend(order.order_id);
            });

            app.MapPost("/api/orders/sort", async (Store store, IHubContext<DashboardHub> hub, DortevexSortJobRequest request) =>
            {
                lock (store)
                {
                    var order = store.orders.FirstOrDefault(o => o.order_idx == request.OrderIdx);
                    if (order == null) return BackendFail($"주문을 찾을 수 없습니다: {request.OrderIdx}", 404);
                    if (string.IsNullOrWhiteSpace(request.DeliveryName) || string.IsNullOrWhiteSpace(request.DeliveryPhone) || string.IsNullOrWhiteSpace(request.DeliveryAddr))
                        return BackendFail("배송지 이름, 전화번호, 주소가 필요합니다.");
                    order.DeliveryAddr = Locate(store, Address(request.DeliveryName, request.DeliveryPhone, request.DeliveryAddr, request.DeliveryAddr2,
                        request.DeliveryLotAddr1, request.DeliveryLotAddr2, request.DeliveryLotAddr3, request.DeliveryLat, request.DeliveryLng));
                    if (order.SubOrders?.LastOrDefault() is { } last) last.DeliveryAddrEntity = order.DeliveryAddr;
                    order.needs_sorting = false;
                    SaveRecipient(store, request.DeliveryPhone, request.DeliveryAddr, request.DeliveryAddr2, order.DeliveryAddr.lot_address_1, order.DeliveryAddr.lot_address_2,
                        order.DeliveryAddr.lot_address_3, request.DeliveryCompany, request.DeliveryJob, null);
                }
                await DashboardHub.Notify(hub, store);
                return Backend(request.OrderIdx);
            });

            app.MapPost("/api/orders/sort-simple", async (Store store, IHubContext<DashboardHub> hub, DortevexSimpleJobSortRequest request) =>
            {
                lock (store)
                {
                    var order = store.orders.FirstOrDefault(o => o.order_idx == request.OrderId);
                    if (order == null) return Fail($"주문을 찾을 수 없습니다: {request.OrderId}", 404);
                    if (string.IsNullOrWhiteSpace(request.Name) || string.IsNullOrWhiteSpace(request.Phone) || string.IsNullOrWhiteSpace(request.Address))
                        return Fail("배송지 이름, 전화번호, 주소가 필요합니다.");
                    order.DeliveryAddr = Locate(store, Address(request.Name, request.Phone, request.Address, request.Address2,
                        request.LotAddress1, request.LotAddress2, request.LotAddress3, request.Lat, request.Lng));
                    order.total_price = request.Price;
                    order.rider_commision = (int)Math.Round(request.Price * commissionRate);
                    order.rider_price = request.Price - order.rider_commision;
                    order.needs_sorting = false;
                    if (order.order_status == "CreateSimpleOrder") order.order_status = "PayCompleted";
                    SaveRecipient(store, request.Phone, request.Address, request.Address2, order.DeliveryAddr.lot_address_1, order.DeliveryAddr.lot_address_2,
                        order.DeliveryAddr.lot_address_3, request.Company, request.Job, request.Memo);
                }
                await DashboardHub.Notify(hub, store);
                return Results.Json(Result.Success("분류가 완료되었습니다."));
            });

            app.MapPut("/api/orders/address", (Store store, DortevexAddressRequest request) =>
            {
                lock (store)
                {
                    var order = store.orders.FirstOrDefault(o => o.order_idx == request.OrderId);
                    if (order == null) return Fail($"주문을 찾을 수 없습니다: {request.OrderId}", 404);
                    order.PickAddr = Locate(store, Update(order.PickAddr, request.Pickup));
                    order.DeliveryAddr = Locate(store, Update(order.DeliveryAddr, request.Delivery));
                    return Results.Json(Result.Success("주소가 변경되었습니다."));
                }
            });

            app.MapDelete("/api/orders/{orderIdx:int}", async (Store store, IHubContext<DashboardHub> hub, int orderIdx) =>
            {
                lock (store)
                {
                    var order = store.orders.FirstOrDefault(o => o.order_idx == orderIdx);
                    if (order == null) return BackendFail($"주문을 찾을 수 없습니다: {orderIdx}", 404);
                    order.isdel = "Y";
                }
                await DashboardHub.Notify(hub, store);
                return Backend(orderIdx);
            });

            app.MapPost("/api/orders/{orderIdx:int}/post-paid", (Store store, int orderIdx) =>
            {
                lock (store)
                {
                    var order = store.orders.FirstOrDefault(o => o.order_idx == orderIdx);
                    if (order == null || !order.isPostPaid) return BackendFail($"후불 주문이 아닙니다: {orderIdx}");
                    order.isSettlement = true;
                    return Backend(orderIdx);
                }
            });

            app.MapGet("/api/orders/{orderId}/state", (Store store, string orderId) =>
            {
                lock (store)
                {
                    var order = store.orders.FirstOrDefault(o => o.order_id == orderId);
                    return order == null
                        ? BackendFail($"주문을 찾을 수 없습니다: {orderId}", 404)
                        : Backend(new DortevexChangeableStateResponse { current_state = order.order_status, changeable_state = Rules.ChangeableStates(order.order_status) });
                }
            });

            app.MapPut("/api/orders/{orderId}/state", async (Store store, IHubContext<DashboardHub> hub, string orderId, StateRequest request) =>
            {
                lock (store)
                {
                    var order = store.orders.FirstOrDefault(o => o.order_id == orderId);
                    if (order == null) return BackendFail($"주문을 찾을 수 없습니다: {orderId}", 404);
                    if (!Rules.ChangeableStates(order.order_status).Contains(request.state)) return BackendFail($"{order.order_status}에서 {request.state}(으)로 바꿀 수 없습니다.");
                    order.order_status = request.state;
                    foreach (var sub in order.SubOrders ?? new()) sub.status = request.state;
                }
                await DashboardHub.Notify(hub, store);
                return Backend(request.state);
            });

            app.MapGet("/api/orders/export", (Store store, DateTime? start, DateTime? end) =>
            {
                using var workbook = new XLWorkbook();
                var sheet = workbook.AddWorksheet("Orders");
                var headers = new[] { "주문번호", "접수일시", "상태", "타입", "삭제", "주문자", "주문자번호", "픽업지", "픽업주소", "배송지", "배송주소", "결제금액", "후불" };
                for (var i = 0; i < headers.Length; i++) sheet.Cell(1, i + 1).Value = headers[i];
                lock (store)
                {
                    var row = 2;
                    foreach (var o in store.orders.Where(o => (start == null || o.regdt >= start) && (end == null || o.regdt < end)).OrderBy(o => o.regdt))
                    {
                        var values = new XLCellValue[] { o.order_id, o.regdt, o.OrderStatusText, o.order_type, o.isdel, o.User?.first_name, o.User?.mobile_phone,
                            o.PickAddr?.first_name, o.PickAddr?.address, o.DeliveryAddr?.first_name, o.DeliveryAddr?.address, o.total_price, o.isPostPaid ? "Y" : "N" };
                        for (var i = 0; i < values.Length; i++) sheet.Cell(row, i + 1).Value = values[i];
                        row++;
                    }
                }
                var stream = new MemoryStream();
                workbook.SaveAs(stream);
                return Results.File(stream.ToArray(), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "orders.xlsx");
            });

            // Address search service
            app.MapGet("/api/address/search", (Store store, string keyword) =>
            {
                lock (store)
                {
                    return Results.Json(store.places.Where(p => Has(p.PlaceName, keyword) || Has(p.Address, keyword))
                        .Select(p => new { p.PlaceName, p.Address, p.Lat, p.Lng }).ToList());
                }
            });

            app.MapGet("/api/address/lot", (Store store, string address) =>
            {
                lock (store)
                {
                    var place = store.PlaceAt(address);
                    return place == null
                        ? Results.NotFound()
                        : Results.Json(new { AddrDepth1 = place.LotAddress1, AddrDepth2 = place.LotAddress2, AddrDepth3 = place.LotAddress3 });
                }
            });

            // Partners
            app.MapGet("/api/partners", (Store store, string state, string excludeState) =>
            {
                lock (store)
                {
                    return Ok(store.partners.Where(p => (string.IsNullOrEmpty(state) || p.state == state) && (string.IsNullOrEmpty(excludeState) || p.state != excludeState))
                        .OrderByDescending(p => p.regdt).ToList());
                }
            });

            app.MapGet("/api/partners/{id}", (Store store, string id) =>
            {
                lock (store)
                {
                    var partner = store.partners.FirstOrDefault(p => p.rider_idx.ToString() == id);
                    return partner == null ? Fail($"파트너를 찾을 수 없습니다: {id}", 404) : Ok(partner);
                }
            });

            app.MapPut("/api/partners/state", (Store store, DortevexRiderStateRequest request) =>
            {
                lock (store)
                {
                    var partner = store.partners.FirstOrDefault(p => p.rider_idx == request.RiderIdx);
                    if (partner == null) return Fail($"파트너를 찾을 수 없습니다: {request.RiderIdx}", 404);
                    if (!DortevexPartnerResponse.States.Any(s => s.State == request.State)) return Fail($"알 수 없는 상태입니다: {request.State}");
                    partner.state = request.State;
                    return Results.Json(Result.Success("가입상태가 변경되었습니다."));
                }
            });

            app.MapPut("/api/partners", (Store store, DortevexPartnerResponse info) =>
            {
                lock (store)
                {
                    var partner = store.partners.FirstOrDefault(p => p.rider_idx == info.rider_idx);
                    if (partner == null) return BackendFail($"파트너를 찾을 수 없습니다: {info.rider_idx}", 404);
                    (partner.first_name, partner.mobile_phone, partner.address, partner.address2, partner.memo) = (info.first_name, info.mobile_phone, info.address, info.address2, info.memo);
                    return Backend(partner.rider_idx);
                }
            });

            app.MapDelete("/api/partners/{riderId}", (Store store, string riderId) =>
            {
                lock (store)
                {
                    var partner = store.partners.FirstOrDefault(p => p.rider_id == riderId);
                    if (partner == null) return BackendFail($"파트너를 찾을 수 없습니다: {riderId}", 404);
                    partner.isdel = "Y";
                    return Backend(riderId);
                }
            });

            // Users
            app.MapGet("/api/users", (Store store) => { lock (store) return Ok(store.users.OrderByDescending(u => u.regdt).ToList()); });

            app.MapGet("/api/users/search", (Store store, string keyword, int limit) =>
            {
                lock (store)
                {
                    // This stub also drops users marked deleted, which the keyword-and-limit
                    // search described on IDortevexUserManager does not mention.
                    return Ok(store.users.Where(u => u.isdel != "Y" && (Has(u.first_name, keyword) || Has(u.mobile_phone, keyword))).Take(limit).ToList());
                }
            });

            app.MapGet("/api/users/{id}", (Store store, string id) =>
            {
                lock (store)
                {
                    var user = store.users.FirstOrDefault(u => u.user_idx.ToString() == id);
                    return user == null ? Fail($"사용자를 찾을 수 없습니다: {id}", 404) : Ok(user);
                }
            });

            app.MapPut("/api/users", (Store store, DortevexUserResponse info) =>
            {
                lock (store)
                {
                    var user = store.users.FirstOrDefault(u => u.user_idx == info.user_idx);
                    if (user == null) return BackendFail($"사용자를 찾을 수 없습니다: {info.user_idx}", 404);
                    (user.first_name, user.mobile_phone, user.address, user.address2, user.memo) = (info.first_name, info.mobile_phone, info.address, info.address2, info.memo);
                    return Backend(user.user_idx);
                }
            });

            app.MapDelete("/api/users/{userId}", (Store store, string userId) =>
            {
                lock (store)
                {
                    var user = store.users.FirstOrDefault(u => u.user_id == userId);
                    if (user == null) return BackendFail($"사용자를 찾을 수 없습니다: {userId}", 404);
                    user.isdel = "Y";
                    return Backend(userId);
                }
            });

            // Settlement
            app.MapGet("/api/settlement/rider-cash", (Store store, DateTime start, DateTime end) =>
            {
                lock (store)
                {
                    return Ok(store.settlements.Where(s => s.end_date.Date >= start.Date && s.end_date.Date <= end.Date).OrderBy(s => s.end_date)
                        .Select(s => Rules.Settle(store, s, commissionRate, taxRate)).Cast<DortevexSettlementRiderCashResponse>().ToList());
                }
            });

            app.MapGet("/api/settlement/rider-cash/{idx:int}", (Store store, int idx) =>
            {
                lock (store)
                {
                    var settlement = store.settlements.FirstOrDefault(s => s.idx == idx);
                    return settlement == null ? Fail($"정산을 찾을 수 없습니다: {idx}", 404) : Ok(Rules.Settle(store, settlement, commissionRate, taxRate));
                }
            });

            app.MapPut("/api/settlement/rider-cash", (Store store, DortevexRiderSettlementRequest request) =>
            {
                lock (store)
                {
                    var settlement = store.settlements.FirstOrDefault(s => s.idx == request.Idx);
                    if (settlement == null) return Fail($"정산을 찾을 수 없습니다: {request.Idx}", 404);
                    if (settlement.status) return Fail("이미 정산되었습니다.");
                    if (string.IsNullOrWhiteSpace(request.Name) || string.IsNullOrWhiteSpace(request.BankName) || string.IsNullOrWhiteSpace(request.AccountNo))
                        return Fail("예금주, 은행, 계좌번호가 필요합니다.");
                    settlement.BankInfo = new DortevexBankInfoResponse { account_holder_name = request.Name, bank_name = request.BankName, account_number = request.AccountNo };
                    settlement.memo = request.Memo;
                    settlement.status = true;
                    return Results.Json(Result.Success("정산되었습니다."));
                }
            });

            app.MapGet("/api/settlement/user-point/{userIdx}", (Store store, string userIdx) =>
            {
                lock (store)
                {
                    return Ok(store.points.Where(p => p.user_idx.ToString() == userIdx).OrderByDescending(p => p.create_date)
                        .Cast<DortevexSettlementUserPointResponse>().ToList());
                }
            });

            app.MapPost("/api/settlement/user-point", (Store store, DortevexChargerUserPointRequest request) =>
            {
                lock (store)
                {
                    if (!store.users.Any(u => u.user_idx == request.UserIdx)) return BackendFail($"사용자를 찾을 수 없습니다: {request.UserIdx}", 404);
                    if (request.Amount == 0) return BackendFail("충전금액이 필요합니다.");
                    var balance = store.points.Where(p => p.user_idx == request.UserIdx).OrderBy(p => p.create_date).LastOrDefault()?.balance ?? 0;
                    var point = new UserPoint
                    {
                        user_idx = request.UserIdx, create_date = DateTime.Now, settlement_type = "충전", change_amount = request.Amount,
                        balance = balance + request.Amount, memo = request.Memo,
                        transaction_idx = (store.points.Max(p => p.transaction_idx) ?? 0) + 1,
                    };
                    store.points.Add(point);
                    return Backend(point.transaction_idx);
                }
            });
        }

        /// <summary>
        /// Why the store refuses to create the order, or null.
        /// </summary>
        private static string Refusal(Store store, DortevexOnSiteOrderRequest request)
        {
            if (!store.users.Any(u => u.user_idx == request.UserIdx && u.isdel != "Y")) return "이용자를 선택하세요.";
            if (string.IsNullOrWhiteSpace(request.PickupAddr) || string.IsNullOrWhiteSpace(request.DeliveryAddr)) return "픽업지와 배송지 주소가 필요합니다.";
            if (request.Price <= 0) return "요금을 입력하세요.";
            return null;
        }

        private static OrderRecord NewOrder(Store store, DortevexOnSiteOrderRequest request, string type, double commissionRate)
        {
            var idx = store.orders.Max(o => o.order_idx) + 1;
            var commission = (int)Math.Round(request.Price * commissionRate);
            return new OrderRecord
            {
                order_idx = idx, order_id = $"D{DateTime.Now:yyMMdd}{idx:D5}", regdt = DateTime.Now, order_type = type, order_status = "PayCompleted",
                User = store.users.First(u => u.user_idx == request.UserIdx),
                PickAddr = Address(request.PickupName, request.PickupPhone, request.PickupAddr, request.PickupAddr2,
                    request.PickupLotAddr1, request.PickupLotAddr2, request.PickupLotAddr3, request.PickupLat, request.PickupLng),
                DeliveryAddr = Address(request.DeliveryName, request.DeliveryPhone, request.DeliveryAddr, request.DeliveryAddr2,
                    request.DeliveryLotAddr1, request.DeliveryLotAddr2, request.DeliveryLotAddr3, request.DeliveryLat, request.DeliveryLng),
                total_price = request.Price, rider_commision = commission, rider_price = request.Price - commission, payment_method = "현장결제",
            };
        }

        private static DortevexOrderAddrResponse Update(DortevexOrderAddrResponse current, DortevexAddressItem item)
        {
            var address = current ?? new DortevexOrderAddrResponse();
            (address.first_name, address.mobile_phone, address.address, address.address2) = (item.Name, item.Phone, item.Address, item.Address2);
            (address.lot_address_1, address.lot_address_2, address.lot_address_3) = (item.LotAddress1, item.LotAddress2, item.LotAddress3);
            return address;
        }

        /// <summary>
        /// The address as the store keeps it: one that the address service knows takes its place's coordinates and lot
        /// address; any other keeps what it was given.
        /// </summary>
        private static DortevexOrderAddrResponse Locate(Store store, DortevexOrderAddrResponse address)
        {
            var place = store.PlaceAt(address.address);
            if (place == null) return address;
            (address.lat, address.lng) = (place.Lat, place.Lng);
            (address.lot_address_1, address.lot_address_2, address.lot_address_3) = (place.LotAddress1, place.LotAddress2, place.LotAddress3);
            return address;
        }

        private static void SaveRecipient(Store store, string phone, string address, string address2, string lot1, string lot2, string lot3, string company, string job, string memo)
        {
            var recipient = store.recipients.FirstOrDefault(r => r.mobile_phone == phone);
            if (recipient == null) store.recipients.Add(recipient = new Recipient { mobile_phone = phone });
            (recipient.Address1, recipient.Address2, recipient.LotAddress1, recipient.LotAddress2, recipient.LotAddress3) = (address, address2, lot1, lot2, lot3);
            (recipient.Company, recipient.Job, recipient.Memo) = (company ?? recipient.Company, job ?? recipient.Job, memo ?? recipient.Memo);
        }

        public record LoginRequest(string email, string password);

        public record StateRequest(string state);
    }
}
