/*
 * Checks that the server enforces its business rules and its token checks, using the client's
 * order and settlement managers against a running server after the shared sign-in. The first test
 * sends requests that each break one rule and expects every one to fail. The second test expects a
 * refusal before sign-in. It then swaps an expired payload into the stored token and expects the
 * client to treat the session as signed out.
 */
using admin_web.Application.Requests.Urbandelivery;
using admin_web.Client.Infrastructure.Authentication;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Orders;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Settlement;
using admin_web.Client.Shared.Constants.Storage;
using admin_web.Shared.Wrapper;
using System.Text;

namespace admin_web.Client.Tests
{
    public class RulesTests : AppTest
    {
        [Fact]
        public async Task TheServerRefusesWhatItsRulesForbid()
        {
            await SignInAsync();
            // The managers are resolved only after sign-in, so their calls carry the stored token.
            var orders = Get<IDortevexOrderManager>();
            var settlement = Get<IDortevexSettlementManager>();

            // Moving order D26121400006 back to PayCompleted must be rejected with HTTP 400, and
            // the body must name WaitDelivery.
            var backwards = await orders.ChangeOrderState("D26121400006", "PayCompleted");
            Assert.False(backwards.success);
            Assert.Equal(400, backwards.statusCode);
            // The cast exposes the raw string body, which the plain result shape does not carry.
            Assert.Contains("WaitDelivery", ((IBackendResult<string>)backwards).data);
            // For order D26121400007 the server must offer Complete as the only allowed next
            // state.
            Assert.Equal(new[] { "Complete" }, (await orders.InquiryChangeableOrderState("D26121400007")).data.changeable_state);

            // These calls return two result shapes: the lowercase `success` wrapper and the
            // `Succeeded` wrapper. Each request breaks one rule, such as an unresolvable
            // destination address, an unknown phone number, a one-digit account number or a zero
            // charge amount.
            Assert.False((await orders.SettlementPostPaid(1)).success);
            Assert.False((await orders.GetEstimatedFareAsync("서울 중구 세종대로 110", "없는 주소")).Succeeded);
            Assert.False((await orders.GetRecipientAsync("010-0000-0000")).Succeeded);
            Assert.False((await settlement.UpdateRiderCashSettlement(new DortevexRiderSettlementRequest { Idx = 1, Name = "한지호", BankName = "국민은행", AccountNo = "1" })).Succeeded);
            Assert.False((await settlement.ChargeUserPoint(new DortevexChargerUserPointRequest { UserIdx = 1, Amount = 0 })).success);
        }

        [Fact]
        public async Task WithoutAValidTokenTheServerRefusesAndAnExpiredTokenIsSignedOut()
        {
            // No sign-in has happened yet, so the manager reports the refusal as a single message
            // that begins with the status code 401.
            var refused = await Get<IDortevexOrderManager>().GetAllAsync();
            Assert.False(refused.Succeeded);
            Assert.StartsWith("401", refused.Messages.Single());

            await SignInAsync();
            var token = await LocalStorage.GetItemAsStringAsync(StorageConstants.Local.AuthToken);
            var parts = token.Split('.');
            // The payload is a JSON object with `exp` set to 1 second after the Unix epoch,
            // encoded as Base64 without `=` padding.
            var expired = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"email\":\"staff@admin.test\",\"exp\":1}")).TrimEnd('=');
            // Only the middle segment is replaced. The real header and signature stay, so the
            // token still splits into three parts.
            await LocalStorage.SetItemAsStringAsync(StorageConstants.Local.AuthToken, $"{parts[0]}.{expired}.{parts[2]}");

            // The state provider reads the stored token and must report an unauthenticated user,
            // because the expiry is in the past.
            Assert.False((await Get<BlazorHeroStateProvider>().GetAuthenticationStateAsync()).User.Identity!.IsAuthenticated);
            Assert.False((await Get<IDortevexOrderManager>().GetAllAsync()).Succeeded);
        }
    }
}
