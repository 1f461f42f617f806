/*
 * Tests the rider settlement list and a settlement's detail page against the server's seeded
 * settlements. The list test checks the status chips and a net amount, then narrows the date range
 * and reloads. The detail tests check the sums, settle a settlement by entering the account
 * details, and open a stop-over order from a history row. OpenDetail waits for the activity-period
 * label before any check.
 */
using admin_web.Client.Pages.DortevexSettlement;
using Bunit;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace admin_web.Client.Tests
{
    public class RiderSettlementTests : AppTest
    {
        /// <summary>
        /// The settlement index is passed as text in the Idx parameter.
        /// </summary>
        private async Task<(IRenderedComponent<MudDialogProvider> Dialogs, IRenderedComponent<RIderCashDetail> Page)> OpenDetail(string idx)
        {
            await SignInAsync();
            var dialogs = RenderProviders();
            var cut = Render<RIderCashDetail>(p => p.Add(c => c.Idx, idx));
            // The activity-period label appearing shows the detail has loaded.
            cut.WaitForAssertion(() => Assert.Contains("활동 기간", cut.Markup));
            return (dialogs, cut);
        }

        [Fact]
        public async Task SettlementsEndingInTheRangeAreListedWithTheirStatus()
        {
            await SignInAsync();
            RenderProviders();
            var cut = Render<RIderCash>();
            cut.WaitForAssertion(() => Assert.Equal(4, Rows(cut).Count));
            // Status chips in row order, one per settlement ending in the default range.
            Assert.Equal(new[] { "정산 완료", "정산 대기", "정산 대기", "정산 예정" }, Rows(cut).Select(r => r.QuerySelector(".mud-chip")!.TextContent.Trim()));
            // The second row's net amount matches the detail total checked in
            // DetailSumsTheDeliveries.
            Assert.Contains("19,174", Rows(cut)[1].TextContent);

            var picker = cut.FindComponent<MudDateRangePicker>();
            var today = DateTime.Today;
            // Picking a range does not reload by itself; Reload applies it.
            await picker.InvokeAsync(() => picker.Instance.DateRangeChanged.InvokeAsync(new DateRange(today.AddDays(-10), today.AddDays(-5))));
            Button(cut, "Reload").Click();
            cut.WaitForAssertion(() => Assert.Equal(new[] { "한지호", "오수아" }, Rows(cut).Select(r => r.QuerySelector("td")!.TextContent.Trim())));
        }

        [Fact]
        public async Task DetailSumsTheDeliveries()
        {
            var (_, cut) = await OpenDetail("2");
            Assert.Contains("2 건", cut.Markup);
            Assert.Contains("2 일", cut.Markup);
            // Net pay is 22,000 − 726 − 2,100 = 19,174.
            Assert.Contains("22,000 원", cut.Markup);
            Assert.Contains("(-) 726 원", cut.Markup);
            Assert.Contains("(-) 2,100 원", cut.Markup);
            Assert.Contains("19,174 원", cut.Markup);
            Assert.Equal(2, Rows(cut).Count);
            // The history lists the sub-order, not the parent order, with its own amount.
            Assert.Contains("9,100", Rows(cut, "D26120500013-1").Single().TextContent);
        }

        [Fact]
        public async Task SettlingNeedsTheAccountAndMarksTheSettlementDone()
        {
            var (dialogs, cut) = await OpenDetail("3");
            Button(cut, "정산 하기").Click();
            dialogs.WaitForAssertion(() => Assert.Contains("입금 은행", dialogs.Markup));
            // DEPOSIT stays disabled until the account holder, bank and account number are all
            // entered.
            Assert.True(Button(dialogs, "DEPOSIT").HasAttribute("disabled"));

            var fields = dialogs.FindComponents<MudTextField<string>>();
            await fields[0].InvokeAsync(() => fields[0].Instance.ValueChanged.InvokeAsync("오수아"));
            await fields[1].InvokeAsync(() => fields[1].Instance.ValueChanged.InvokeAsync("우리은행"));
            await fields[2].InvokeAsync(() => fields[2].Instance.ValueChanged.InvokeAsync("1002-123-456789"));
            dialogs.WaitForAssertion(() => Assert.False(Button(dialogs, "DEPOSIT").HasAttribute("disabled")));
            Button(dialogs, "DEPOSIT").Click();

            // After the deposit the button reads done and is disabled, and the holder's name is
            // shown.
            cut.WaitForAssertion(() => Assert.True(Button(cut, "정산 완료").HasAttribute("disabled")));
            Assert.Contains("예금주: 오수아", cut.Markup);
        }

        [Fact]
        public async Task HistoryRowOpensItsStopOverOrder()
        {
            var (dialogs, cut) = await OpenDetail("2");
            // The history row's button opens the parent order's detail, which lists the other
            // sub-order as well.
            Rows(cut, "D26120500013-1").Single().QuerySelector("button")!.Click();
            dialogs.WaitForAssertion(() => Assert.Contains("D26120500013-2", dialogs.Markup));
            Assert.Contains("<b>주문번호</b> D26120500013", dialogs.Markup);
        }
    }
}
