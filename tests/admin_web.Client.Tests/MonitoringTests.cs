/*
 * Checks the monitoring map against the waiting orders the test server holds, comparing the
 * rendered marker list, the order table and the map's center, bounds and info window text. The
 * same three orders seed each test. One test also changes an order's state through the manager and
 * refreshes. Another edits the server store directly before the page loads.
 */
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Orders;
using admin_web.Client.Pages.DortevexMonitoring;
using Bunit;
using Microsoft.Extensions.DependencyInjection;

namespace admin_web.Client.Tests
{
    public class MonitoringTests : AppTest
    {
        /// <summary>
        /// Waits for both the markers and the rows to reach three, so the tests start from a fully
        /// loaded map and table.
        /// </summary>
        private async Task<IRenderedComponent<MonitoringMap>> OpenMap()
        {
            await SignInAsync();
            RenderProviders();
            var cut = Render<MonitoringMap>();
            cut.WaitForAssertion(() => Assert.Equal((3, 3), (cut.FindAll(".map-marker").Count, Rows(cut).Count)));
            return cut;
        }

        [Fact]
        public async Task WaitingOrdersAndMarkersMatchOneToOneAndFollowClicksAndRefresh()
        {
            var cut = await OpenMap();
            Assert.Equal(new[] { "1", "2", "3" }, cut.FindAll("tbody tr").Select(r => r.QuerySelector("th")!.TextContent.Trim()));
            // Each marker reads "number @ lat, lng", and the number matches the row's number in
            // the first cell.
            Assert.Equal(new[] { "1 @ 37.5133, 127.1001", "2 @ 37.5256, 126.9226", "3 @ 37.5704, 126.9921" },
                cut.FindAll(".map-marker").Select(m => m.TextContent));
            Assert.Equal(new[] { "고객B", "고객C", "고객D" }, cut.FindAll("tbody tr").Select(r => r.QuerySelectorAll("td")[1].TextContent));

            // Clicking the second row recenters the map on that order's coordinates.
            cut.FindAll("tbody tr")[1].Click();
            cut.WaitForAssertion(() => Assert.StartsWith("중심 37.5256, 126.9226", cut.Find(".map-center").TextContent));

            cut.FindAll(".map-marker")[2].Click();
            cut.WaitForAssertion(() => Assert.Contains("고객D", cut.Find(".map-info-window").TextContent));
            Assert.Contains("김민준", cut.Find(".map-info-window").TextContent);

            // Moving the third order to WaitPickup takes it off the waiting list, and after the
            // refresh the remaining markers are renumbered, so the third order's coordinates are
            // gone.
            Assert.True((await Get<IDortevexOrderManager>().ChangeOrderState("D26121400003", "WaitPickup")).success);
            Button(cut, "REFRESH").Click();
            cut.WaitForAssertion(() => Assert.Equal(new[] { "1 @ 37.5133, 127.1001", "2 @ 37.5704, 126.9921" }, cut.FindAll(".map-marker").Select(m => m.TextContent)));
            cut.WaitForAssertion(() => Assert.Equal(new[] { "고객B", "고객D" }, Rows(cut).Select(r => r.QuerySelectorAll("td")[1].TextContent)));
        }

        [Fact]
        public async Task FitCoversEveryMarker()
        {
            var cut = await OpenMap();
            Button(cut, "Fit").Click();

            cut.WaitForAssertion(() => Assert.Equal("범위 N 37.5704 S 37.5133 E 127.1001 W 126.9226", cut.Find(".map-bounds").TextContent));
            // The center is the midpoint of the bounds: (37.5704 + 37.5133) / 2 = 37.54185 and
            // (127.1001 + 126.9226) / 2 = 127.01135.
            Assert.StartsWith("중심 37.54185, 127.01135 (zoom 10)", cut.Find(".map-center").TextContent);
        }

        [Fact]
        public async Task AnOrderWithoutALongitudeIsListedWithoutAMarker()
        {
            var store = Server.Services.GetRequiredService<AdminServer.Store>();
            // The store is locked because the server may read it at the same time, and the edit is
            // made before the page loads so the first fetch already sees it.
            lock (store) store.orders.Single(o => o.order_id == "D26121400003").DeliveryAddr.lng = null;
            await SignInAsync();
            RenderProviders();
            var cut = Render<MonitoringMap>();
            cut.WaitForAssertion(() => Assert.Equal(3, Rows(cut).Count));
            // The order without a longitude keeps its row but gets no marker; the other markers
            // keep their row numbers, so the list skips 2.
            Assert.Equal(new[] { "1 @ 37.5133, 127.1001", "3 @ 37.5704, 126.9921" }, cut.FindAll(".map-marker").Select(m => m.TextContent));
        }
    }
}
