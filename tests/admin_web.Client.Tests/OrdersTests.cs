/*
 * Exercises the orders list and the dialogs opened from each row's menu against the test server's
 * seeded orders. Tests cover paging and search, the deleted-orders switch, invoice printing
 * through JS interop, address updates, deletion, state changes, post-paid settlement and the Excel
 * export. Most tests start from OpenOrders, which signs in and waits for the first page. Results
 * are read back from the refreshed table, the dialogs or the recorded JS calls.
 */
using admin_web.Client.Pages.DortevexMonitoring;
using admin_web.Client.Pages.DortevexOrders;
using Bunit;
using ClosedXML.Excel;
using MudBlazor;

namespace admin_web.Client.Tests
{
    public class OrdersTests : AppTest
    {
        private async Task<(IRenderedComponent<MudDialogProvider> Dialogs, IRenderedComponent<Orders2> Page)> OpenOrders()
        {
            await SignInAsync();
            var dialogs = RenderProviders();
            var cut = Render<Orders2>();
            // Ten rows is a full first page, so later steps act on a loaded table.
            cut.WaitForAssertion(() => Assert.Equal(10, Rows(cut).Count));
            return (dialogs, cut);
        }

        /// <summary>
        /// Sets the first string field on the page, which is the search box, through ValueChanged
        /// on the dispatcher, as typing and committing would.
        /// </summary>
        private static async Task Search(IRenderedComponent<Orders2> cut, string text)
        {
            var search = cut.FindComponent<MudTextField<string>>();
            await search.InvokeAsync(() => search.Instance.ValueChanged.InvokeAsync(text));
        }

        [Fact]
        public async Task ListPagesWithTheServersTotalSearchesAndShowsDeletedOrdersOnlyWithTheSwitch()
        {
            var (_, cut) = await OpenOrders();
            // Spaces are removed so the check does not depend on how the pager spaces its text; 13
            // is the server's total, shown ten to a page.
            cut.WaitForAssertion(() => Assert.Contains("1-10of13", cut.Find(".mud-table-pagination").TextContent.Replace(" ", "")));

            await Search(cut, "고객K");
            // A customer name search narrows the list to the one order with that customer.
            cut.WaitForAssertion(() => Assert.Contains("D26120500013", Assert.Single(Rows(cut)).TextContent));
            Assert.Contains("한지호,오수아", Rows(cut)[0].TextContent);
            ShowDetails(cut, "D26120500013", "서브주문번호");

            await Search(cut, "");
            cut.Find("input[type=checkbox]").Change(true);
            // With the switch on, the list shows only the deleted order.
            cut.WaitForAssertion(() => Assert.Contains("D26121100010", Assert.Single(Rows(cut)).TextContent));
            Assert.Contains("삭제", Rows(cut)[0].QuerySelector(".mud-chip")!.TextContent);

            cut.Find("input[type=checkbox]").Change(false);
            cut.WaitForAssertion(() => Assert.Equal(10, Rows(cut).Count));
            cut.FindAll(".mud-table-pagination button").Last().Click();
            // The last pager button goes to the last page, which holds 13 − 10 = 3 orders.
            cut.WaitForAssertion(() => Assert.Equal(3, Rows(cut).Count));
            Assert.Contains("D26112900015", Rows(cut).Last().TextContent);
        }

        [Theory]
        [InlineData(typeof(Orders2))]
        [InlineData(typeof(UnsortedOrders))]
        [InlineData(typeof(UnsortedOrders2))]
        [InlineData(typeof(MonitoringMap))]
        public void AListTheServerRefusesShowsItsAnswerAndAnEmptyTable(Type page)
        {
            RenderProviders();
            // The component type is only known at run time, so it is opened through a render
            // fragment.
            var cut = Render(b => { b.OpenComponent(0, page); b.CloseComponent(); });
            Snackbars.WaitForAssertion(() => Assert.Contains("401 Unauthorized", Snackbars.Markup));
            // The table is still rendered with no rows, not replaced by an error view.
            cut.WaitForAssertion(() => Assert.NotNull(cut.Find(".mud-table")));
            Assert.Empty(cut.FindAll("tbody tr.mud-table-row"));
        }

        [Fact]
        public async Task InvoicePrintsTheOrdersSenderRecipientAndGoodsThroughTheBrowser()
        {
            var (_, cut) = await OpenOrders();
            var row = Rows(cut, "D26121400001").Single();
            ClickMenuItem(row, "송장인쇄");

            // bUnit's JS interop records the printInvoice call; its first argument is the invoice
            // HTML.
            var html = JSInterop.VerifyInvoke("printInvoice").Arguments[0] as string;
            var orderId = row.QuerySelectorAll("td")[0].TextContent.Trim();
            Assert.Contains(orderId, html);
            Assert.Contains("김민준", html);
            Assert.Contains("고객A", html);
            Assert.Contains("서울 강남구 강남대로 396", html);
            Assert.Contains("서류", html);
        }

        [Fact]
        public async Task AddressUpdateNeedsTheRequiredFieldsAndShowsAfterTheReload()
        {
            var (dialogs, cut) = await OpenOrders();
            ClickMenuItem(Rows(cut, "D26121400001").Single(), "주소수정");
            dialogs.WaitForAssertion(() => Assert.Contains("주소변경", dialogs.Markup));
            var fields = dialogs.FindComponents<MudTextField<string>>();
            // Field 4 in the dialog holds the order's recipient name.
            Assert.Equal("고객A", fields[4].Instance.Value);

            // Clearing a required field disables Update.
            await fields[4].InvokeAsync(() => fields[4].Instance.ValueChanged.InvokeAsync(""));
            dialogs.WaitForAssertion(() => Assert.True(Button(dialogs, "Update").HasAttribute("disabled")));
            await fields[4].InvokeAsync(() => fields[4].Instance.ValueChanged.InvokeAsync("고객AA"));
            await fields[7].InvokeAsync(() => fields[7].Instance.ValueChanged.InvokeAsync("1203호"));
            dialogs.WaitForAssertion(() => Assert.False(Button(dialogs, "Update").HasAttribute("disabled")));
            Button(dialogs, "Update").Click();

            dialogs.WaitForAssertion(() => Assert.DoesNotContain("주소변경", dialogs.Markup));
            // The dialog's own reload may still be under way: search until the table shows the search's answer.
            for (var i = 0; i < 10 && Rows(cut).Count != 1; i++)
            {
                await Search(cut, "고객AA");
                // Up to ten tries 200 ms apart, about two seconds in all.
                await Task.Delay(200);
            }
            ShowDetails(cut, "D26121400001", "고객AA");
            Assert.Contains("1203호", cut.Markup);
        }

        [Fact]
        public async Task AnAddressUpdateThatCannotReachTheServerClosesAsCancelled()
        {
            var (dialogs, cut) = await OpenOrders();
            IDialogReference dialog = null;
            // The dialog reference is captured when the service adds it, so its result can be
            // awaited after the server goes away.
            Get<IDialogService>().OnDialogInstanceAdded += reference => dialog = reference;
            ClickMenuItem(Rows(cut, "D26121400001").Single(), "주소수정");
            dialogs.WaitForAssertion(() => Assert.False(Button(dialogs, "Update").HasAttribute("disabled")));
            // Disposing the server before Update makes the request fail.
            await Server.DisposeAsync();
            Button(dialogs, "Update").Click();

            // The wait is bounded so a dialog that never closes fails the test instead of hanging
            // it.
            Assert.True((await dialog!.Result.WaitAsync(TimeSpan.FromSeconds(10)))!.Canceled);
            Assert.DoesNotContain("주소가 변경되었습니다.", Snackbars.Markup);
        }
    
        /// <summary>
        /// Waits for the confirmation dialog to show the button, then clicks it.
        /// </summary>
        private void Confirm(IRenderedComponent<MudDialogProvider> dialogs, string button)
        {
            dialogs.WaitForAssertion(() => Assert.Contains(button, dialogs.Markup));
            Button(dialogs, button).Click();
        }

        [Fact]
        public async Task DeletedOrderLeavesTheListAndShowsMarkedWithTheSwitch()
        {
            var (dialogs, cut) = await OpenOrders();
            ClickMenuItem(Rows(cut, "D26121400001").Single(), "주문삭제");
            Confirm(dialogs, "삭제");

            // A deleted order leaves the default list.
            cut.WaitForAssertion(() => Assert.Empty(Rows(cut, "D26121400001")));
            cut.Find("input[type=checkbox]").Change(true);
            cut.WaitForAssertion(() => Assert.Single(Rows(cut, "D26121400001")));
            Assert.Contains("삭제", Rows(cut, "D26121400001")[0].QuerySelector(".mud-chip")!.TextContent);
        }

        [Fact]
        public async Task DetailOffersTheStatesThatMayFollowAndChangesTheState()
        {
            var (dialogs, cut) = await OpenOrders();
            ClickMenuItem(Rows(cut, "D26121400006").Single(), "주문상세");
            dialogs.WaitForAssertion(() => Assert.Equal(new object[] { "WaitDelivery", "Complete" },
                dialogs.FindComponents<MudChip<object>>().Where(c => !c.Instance.Disabled).Select(c => c.Instance.Value)));
            dialogs.WaitForAssertion(() => Assert.Contains("배송중", dialogs.Find(".mud-chip-selected").TextContent));
            Assert.Contains("img/map-marker-2-64_2.png", dialogs.Find("img").GetAttribute("src"));

            dialogs.FindAll(".mud-chip").Single(c => c.TextContent.Contains("배송완료")).Click();
            Button(dialogs, "Update").Click();
            // After the update the order is at WaitDelivery, so only Complete remains enabled.
            dialogs.WaitForAssertion(() => Assert.Equal(new object[] { "Complete" }, dialogs.FindComponents<MudChip<object>>().Where(c => !c.Instance.Disabled).Select(c => c.Instance.Value)));
            // The list does not update itself from the dialog; the manual refresh brings the new
            // state in.
            Button(cut, "REFRESH").Click();
            cut.WaitForAssertion(() => Assert.Contains("배송완료", Rows(cut, "D26121400006")[0].TextContent));
        }

        [Fact]
        public async Task StopOverDetailShowsEverySubOrderAndOpensAPhoto()
        {
            var (dialogs, cut) = await OpenOrders();
            await Search(cut, "D26120500013");
            cut.WaitForAssertion(() => Assert.Single(Rows(cut)));
            ClickMenuItem(Rows(cut, "D26120500013").Single(), "주문상세");
            dialogs.WaitForAssertion(() => Assert.Contains("D26120500013-2", dialogs.Markup));
            Assert.Contains("D26120500013-1", dialogs.Markup);
            Assert.Contains("집하", dialogs.Markup);
            Assert.Contains("한지호 (010-2222-0001)", dialogs.Markup);
            Assert.Contains("오수아 (010-2222-0002)", dialogs.Markup);
            // Three photos are shown; clicking one opens it enlarged as img.fit.
            Assert.Equal(3, dialogs.FindAll("img").Count);

            dialogs.FindAll("img")[0].Click();
            dialogs.WaitForAssertion(() => Assert.Single(dialogs.FindAll("img.fit")));
            Assert.Equal("img/map-marker-2-64_2.png", dialogs.Find("img.fit").GetAttribute("src"));
        }

        [Fact]
        public async Task PostPaidSettlementMarksTheOrderPaidAndRemovesTheMenuItem()
        {
            var (dialogs, cut) = await OpenOrders();
            Assert.Contains("후불", Rows(cut, "D26121400007")[0].TextContent);
            ClickMenuItem(Rows(cut, "D26121400007").Single(), "후불요금정산");
            Confirm(dialogs, "수납처리");

            cut.WaitForAssertion(() => Assert.Contains("완납", Rows(cut, "D26121400007")[0].TextContent));
            // The menu is reopened to check its items after the settlement.
            Rows(cut, "D26121400007")[0].QuerySelector(".mud-menu button")!.Click();
            Popovers.WaitForAssertion(() => Assert.Contains("주문상세", Popovers.Markup));
            Assert.DoesNotContain("후불요금정산", Popovers.Find(".mud-popover-open").TextContent);
        }

        [Fact]
        public async Task ExcelHasOneRowPerOrderRegisteredInTheRange()
        {
            var (dialogs, cut) = await OpenOrders();
            // The first icon button on the page opens the export dialog.
            cut.Find("button.mud-icon-button").Click();
            Confirm(dialogs, "Download");

            // A longer timeout allows for building the workbook.
            cut.WaitForAssertion(() => JSInterop.VerifyInvoke("Download"), TimeSpan.FromSeconds(10));
            var download = JSInterop.VerifyInvoke("Download").Arguments[0]!;
            // The properties are read by reflection so the test does not depend on the argument's
            // type.
            var bytes = (byte[])download.GetType().GetProperty("ByteArray")!.GetValue(download)!;
            Assert.StartsWith("orders2_", (string)download.GetType().GetProperty("FileName")!.GetValue(download)!);
            using var workbook = new XLWorkbook(new MemoryStream(bytes));
            // The header row is skipped and the first column holds order ids.
            var ids = workbook.Worksheet(1).RowsUsed().Skip(1).Select(r => r.Cell(1).GetString()).ToList();
            // The count includes the deleted order, which the default list hides.
            Assert.Equal(16, ids.Count);
            Assert.Contains("D26121100010", ids);
        }
    }
}
