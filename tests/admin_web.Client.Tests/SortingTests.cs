/*
 * Exercises the sorting pages against the running server by rendering them and driving their row
 * menus and dialogs. UnsortedOrders holds stop-over orders and UnsortedOrders2 holds simple jobs.
 * A sorting, deletion or detail dialog is opened from a row's menu. A finished sort must remove
 * the row from the sorting list, and the Orders2 page must then show the new delivery area. One
 * test edits the server's in-memory store directly to mix in other order types. The expected row
 * counts come from the server's seeded data.
 */
using admin_web.Client.Pages.DortevexOrders;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;

namespace admin_web.Client.Tests
{
    public class SortingTests : AppTest
    {
        /// <summary>
        /// The dialog provider is rendered before the page, so dialogs the page opens have a host.
        /// The wait on the row count ensures the first load has finished before any clicks.
        /// </summary>
        private async Task<(IRenderedComponent<MudDialogProvider> Dialogs, IRenderedComponent<T> Page)> OpenPage<T>(int rows) where T : IComponent
        {
            await SignInAsync();
            var dialogs = RenderProviders();
            var cut = Render<T>();
            cut.WaitForAssertion(() => Assert.Equal(rows, Rows(cut).Count));
            return (dialogs, cut);
        }

        /// <summary>
        /// Renders the general order list separately and requires exactly one row for the order,
        /// with the expected delivery area in its text.
        /// </summary>
        private void ShowsInOrders(string orderId, string deliveryArea)
        {
            var orders = Render<Orders2>();
            orders.WaitForAssertion(() => Assert.Contains(deliveryArea, Rows(orders, orderId).Single().TextContent));
        }

        [Fact]
        public async Task SortedStopOverOrderLeavesTheListAndShowsItsNewDeliveryInOrders()
        {
            var (dialogs, cut) = await OpenPage<UnsortedOrders>(1);
            ClickMenuItem(Rows(cut, "D26121400014").Single(), "분류작업");
            dialogs.WaitForAssertion(() => Assert.Contains("배송지 분류", dialogs.Markup));
            // Update stays disabled until the recipient and the address are filled in.
            Assert.True(Button(dialogs, "Update").HasAttribute("disabled"));

            Pick(dialogs, 0, "010-4444-0003", "/010-4444-0003/");
            dialogs.FindAll("input")[1].Input("문하린");
            // The third input is an address search. Choosing the 건대입구역 result must resolve to the
            // address checked on the next line.
            Pick(dialogs, 2, "건대", "건대입구역");
            dialogs.WaitForAssertion(() => Assert.Contains("서울 광진구 화양동", dialogs.Markup));
            dialogs.WaitForAssertion(() => Assert.False(Button(dialogs, "Update").HasAttribute("disabled")));
            Button(dialogs, "Update").Click();

            // After the update the only stop-over order is sorted, so the list becomes empty.
            cut.WaitForAssertion(() => Assert.Empty(Rows(cut)));
            ShowsInOrders("D26121400014", "화양동");
        }

        [Fact]
        public async Task StopOverListPagesOnlyTheStopOverOrdersAmongOtherTypesToSort()
        {
            var store = Server.Services.GetRequiredService<AdminServer.Store>();
            // The lock on the store stops the server's request handling from reading the orders
            // mid-update. Flagging every OnSite order for sorting checks that the page still
            // filters by the stop-over type.
            lock (store) store.orders.Where(o => o.order_type == "OnSite").ToList().ForEach(o => o.needs_sorting = true);
            var (_, cut) = await OpenPage<UnsortedOrders>(1);
            Assert.Contains("D26121400014", Rows(cut)[0].TextContent);
            // Spaces are stripped because the pager's text spacing varies. "1-1of1" means the
            // total counts only the stop-over order.
            Assert.Contains("1-1of1", cut.Find(".mud-table-pagination").TextContent.Replace(" ", ""));
        }

        [Fact]
        public async Task SimpleJobStartsOnTheRecipientsAddressTakesTheFareAndLeavesTheList()
        {
            var (dialogs, cut) = await OpenPage<UnsortedOrders2>(2);
            ClickMenuItem(Rows(cut, "D26121400011").Single(), "분류작업");
            // Order D26121400011 has a known recipient, so the dialog opens pre-filled with that
            // recipient's address and company name.
            dialogs.WaitForAssertion(() => Assert.Contains("서울 종로구 종로3가", dialogs.Markup));
            dialogs.WaitForAssertion(() => Assert.Contains("서울 종로구 종로 129", dialogs.FindAll("input").Select(i => i.GetAttribute("value"))));
            Assert.Contains("종로상사", dialogs.FindAll("input").Select(i => i.GetAttribute("value")));

            Button(dialogs, "요금산정").Click();
            // The fare button must write a non-zero value into the numeric fare field before the
            // update is sent.
            dialogs.WaitForAssertion(() => Assert.NotEqual(0, dialogs.FindComponent<MudNumericField<int>>().Instance.Value));
            Button(dialogs, "Update").Click();

            // The first cell of each row holds the order id. Only D26121400012 may remain.
            cut.WaitForAssertion(() => Assert.Equal(new[] { "D26121400012" }, Rows(cut).Select(r => r.QuerySelectorAll("td")[0].TextContent.Trim())));
            ShowsInOrders("D26121400011", "종로3가");
        }

        [Fact]
        public async Task SimpleJobWithoutAKnownRecipientCannotBeSortedUntilAnAddressIsChosen()
        {
            var (dialogs, cut) = await OpenPage<UnsortedOrders2>(2);
            ClickMenuItem(Rows(cut, "D26121400012").Single(), "분류작업");
            dialogs.WaitForAssertion(() => Assert.Contains("간편작업분류", dialogs.Markup));
            // D26121400012 has no known recipient, so nothing is pre-filled and Update stays
            // disabled until an address is picked.
            dialogs.WaitForAssertion(() => Assert.True(Button(dialogs, "Update").HasAttribute("disabled")));

            Pick(dialogs, 2, "서울역", "서울역");
            dialogs.WaitForAssertion(() => Assert.False(Button(dialogs, "Update").HasAttribute("disabled")));
        }

        [Fact]
        public async Task SimpleJobDeletedFromTheSortingList()
        {
            var (dialogs, cut) = await OpenPage<UnsortedOrders2>(2);
            ClickMenuItem(Rows(cut, "D26121400012").Single(), "주문삭제");
            // The confirmation quotes the order by its trailing number, 12.
            dialogs.WaitForAssertion(() => Assert.Contains("주문번호 12를", dialogs.Markup));
            Button(dialogs, "삭제").Click();

            cut.WaitForAssertion(() => Assert.Single(Rows(cut)));
            // Ticking the page's checkbox brings the deleted order back into view, which shows the
            // order was kept rather than erased.
            cut.Find("input[type=checkbox]").Change(true);
            cut.WaitForAssertion(() => Assert.Single(Rows(cut, "D26121400012")));
        }

        [Fact]
        public async Task StopOverDetailOpensFromTheSortingList()
        {
            var (dialogs, cut) = await OpenPage<UnsortedOrders>(1);
            ClickMenuItem(Rows(cut, "D26121400014").Single(), "주문상세");
            // The detail dialog lists sub-orders by the order id plus a "-1" suffix, along with
            // the delivery kind.
            dialogs.WaitForAssertion(() => Assert.Contains("D26121400014-1", dialogs.Markup));
            Assert.Contains("직송", dialogs.Markup);
        }
    }
}
