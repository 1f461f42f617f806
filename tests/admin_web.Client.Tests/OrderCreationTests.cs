/*
 * Creates orders through the on-site intake dialogs of the orders page and checks what the server
 * stored. OpenDialog waits for the page's first ten rows before opening a dialog, and FillOrder
 * enters a known customer, a pickup address and a new delivery contact. The tests cover a computed
 * fare, a server refusal that leaves the dialog open, and a stop-over order that the server splits
 * at a hub. Results are read back from the refreshed list and the order details.
 */
using admin_web.Client.Pages.DortevexOrders;
using Bunit;
using MudBlazor;

namespace admin_web.Client.Tests
{
    public class OrderCreationTests : AppTest
    {
        private async Task<(IRenderedComponent<MudDialogProvider> Dialogs, IRenderedComponent<Orders2> Page)> OpenDialog(string button)
        {
            await SignInAsync();
            var dialogs = RenderProviders();
            var cut = Render<Orders2>();
            // Waiting for the first page of rows makes sure the page has loaded before its buttons
            // are used.
            cut.WaitForAssertion(() => Assert.Equal(10, Rows(cut).Count));
            Button(cut, button).Click();
            // The fare button's label appearing is the sign that the dialog is open.
            dialogs.WaitForAssertion(() => Assert.Contains("요금산정", dialogs.Markup));
            return (dialogs, cut);
        }

        /// <summary>
        /// The customer, a past pickup address of the customer's phone, and a new delivery number, name and address.
        /// The inputs: 0 customer, 1 pickup phone, 2 name, 3 address search, 4 detail, 5 delivery phone, 6 name, 7 address search.
        /// </summary>
        private void FillOrder(IRenderedComponent<MudDialogProvider> dialogs, bool withCustomer = true)
        {
            // Skipping the customer leaves the order without a customer, which the refusal test
            // relies on.
            if (withCustomer) Pick(dialogs, 0, "이서연", "010-1111-0002");
            Pick(dialogs, 1, "010-1111-0002", "이서연/010-1111-0002/서울 강남구 강남대로 396");
            // The option chosen for the delivery phone marks the number as a new contact, so the
            // name is typed next instead of being filled in from a past address.
            Pick(dialogs, 5, "010-5555-0001", "(신규)");
            dialogs.FindAll("input")[6].Input("새고객");
            Pick(dialogs, 7, "종로", "종로3가역");
            // Waits until the chosen delivery address has resolved to its district before a fare
            // or Save is attempted.
            dialogs.WaitForAssertion(() => Assert.Contains("서울 종로구 종로3가", dialogs.Markup));
        }

        [Fact]
        public async Task OnSiteOrderIsCreatedWithWhatWasEntered()
        {
            var (dialogs, cut) = await OpenDialog("현장접수");
            // Save stays disabled while the dialog is empty.
            Assert.True(Button(dialogs, "Save").HasAttribute("disabled"));
            FillOrder(dialogs);
            Button(dialogs, "요금산정").Click();
            // The fare field leaves zero only when the fare request answers, so its value is read
            // after this wait.
            dialogs.WaitForAssertion(() => Assert.NotEqual(0, dialogs.FindComponent<MudNumericField<int>>().Instance.Value));
            var fare = dialogs.FindComponent<MudNumericField<int>>().Instance.Value;
            dialogs.WaitForAssertion(() => Assert.False(Button(dialogs, "Save").HasAttribute("disabled")));
            Button(dialogs, "Save").Click();

            dialogs.WaitForAssertion(() => Assert.DoesNotContain("요금산정", dialogs.Markup));
            cut.WaitForAssertion(() => Assert.Contains("종로3가", Rows(cut)[0].TextContent));
            var row = Rows(cut)[0];
            Assert.Contains("이서연", row.TextContent);
            Assert.Contains("종로3가", row.TextContent);
            ShowDetails(cut, "종로3가", "010-5555-0001");
            // The amount computed in the dialog must be the amount stored as the payment.
            Assert.Contains($"<b>결제금액</b> {fare}", cut.Markup);
        }

        [Theory]
        [InlineData("현장접수")]
        [InlineData("현장접수v2")]
        public async Task ARefusedCreateShowsTheServersMessageAndKeepsTheDialogOpen(string dialog)
        {
            var (dialogs, _) = await OpenDialog(dialog);
            FillOrder(dialogs, withCustomer: false);
            // Typing a fare by hand enables Save without a fare request, so the server receives
            // the order with no customer.
            dialogs.FindComponent<MudNumericField<int>>().Find("input").Change("9000");
            dialogs.WaitForAssertion(() => Assert.False(Button(dialogs, "Save").HasAttribute("disabled")));
            Button(dialogs, "Save").Click();

            Snackbars.WaitForAssertion(() => Assert.Contains("이용자를 선택하세요.", Snackbars.Markup));
            // The fare button label is still present, which shows the dialog stayed open after the
            // refusal.
            Assert.Contains("요금산정", dialogs.Markup);
        }

        [Fact]
        public async Task StopOverOrderThroughAHubGetsPickupToHubToDeliverySubOrders()
        {
            var (dialogs, cut) = await OpenDialog("현장접수v2");
            FillOrder(dialogs);
            // The checkbox turns the order into a stop-over through a hub.
            dialogs.Find("input[type=checkbox]").Change(true);
            dialogs.FindComponent<MudNumericField<int>>().Find("input").Change("20000");
            dialogs.WaitForAssertion(() => Assert.False(Button(dialogs, "Save").HasAttribute("disabled")));
            Button(dialogs, "Save").Click();

            dialogs.WaitForAssertion(() => Assert.DoesNotContain("요금산정", dialogs.Markup));
            cut.WaitForAssertion(() => Assert.Contains("종로3가", Rows(cut)[0].TextContent));
            Assert.Contains("StopOver", Rows(cut)[0].TextContent);
            // The detail shows two legs: pickup to the hub, then hub to the new delivery contact.
            ShowDetails(cut, "종로3가", "<b>도착지</b> 중구 허브");
            Assert.Contains("<b>출발지</b> 이서연", cut.Markup);
            Assert.Contains("<b>도착지</b> 중구 허브", cut.Markup);
            Assert.Contains("<b>출발지</b> 중구 허브", cut.Markup);
            Assert.Contains("<b>도착지</b> 새고객", cut.Markup);
        }
    }
}
