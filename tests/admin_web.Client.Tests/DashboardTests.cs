using admin_web.Client.Infrastructure.Managers.Urbandelivery.Orders;
using admin_web.Client.Pages.Content;
using admin_web.Client.Shared;
using admin_web.Client.Shared.Constants.Storage;
using admin_web.Domain.Entities.UrbanDelivery;
using Bunit;
using Microsoft.JSInterop;

namespace admin_web.Client.Tests
{
    public class DashboardTests : AppTest
    {
        private static string Tile(IRenderedComponent<Home> cut, string label)
            => cut.FindAll(".mud-paper").First(p => p.QuerySelector(".mud-typography-subtitle1")?.TextContent.Trim() == label)
                .QuerySelector(".mud-typography-h5")!.TextContent.Trim();

        /// <summary>
        /// Waits for the hub's push to reach the page (it keeps the model in local storage), then renders the page again:
        /// in the browser the hub's callbacks run on the page's one thread and render from there, but here they run on
        /// another thread, where Home's StateHasChanged is refused.
        /// </summary>
        private async Task WaitForPush(IRenderedComponent<Home> cut, Func<DortevexDashboardModel, bool> arrived)
        {
            for (var i = 0; i < 100; i++)
            {
                var stored = await LocalStorage.GetItemAsync<DortevexDashboardModel>(StorageConstants.Local.DashboardItem);
                if (stored != null && arrived(stored)) break;
                await Task.Delay(100);
            }
            // The hub's UpdateDashboard follows its model at once; let its handler finish before rendering.
            await Task.Delay(500);
            cut.Render();
        }

        [Fact]
        public async Task AFreshBrowserGetsTheStoresCountsAndTheirChangesWithoutAReload()
        {
            await SignInAsync();
            RenderProviders();
            var cut = Render<Home>();
            await WaitForPush(cut, model => model.TotalOrderCount > 0);
            Assert.Equal("15", Tile(cut, "주문건수(전체)"));
            Assert.Equal(new[] { "10", "2", "4", "3", "1", "1", "1" },
                new[] { "주문건수(일별)", "간편접수 분류대기", "주문생성", "파트너대기", "픽업중", "배송중", "배송완료" }.Select(label => Tile(cut, label)));
            Assert.Contains("<table class=\"chart-line\">", cut.Markup);

            Assert.True((await Get<IDortevexOrderManager>().ChangeOrderState("D26121400002", "WaitPickup")).success);
            await WaitForPush(cut, model => model.TodayWaitPickupCount == 2);
            Assert.Equal(("2", "2"), (Tile(cut, "파트너대기"), Tile(cut, "픽업중")));
        }

        [Fact]
        public void ANewVersionBringsUpTheNoticeWhichReloadsThePage()
        {
            RenderProviders();
            var cut = Render<UpdateAvailableDetector>();
            var registration = JSInterop.VerifyInvoke("registerForUpdateAvailableNotification");
            Assert.Equal(nameof(UpdateAvailableDetector.OnUpdateAvailable), registration.Arguments[1]);
            var detector = ((DotNetObjectReference<UpdateAvailableDetector>)registration.Arguments[0]!).Value;

            cut.InvokeAsync(detector.OnUpdateAvailable);
            Snackbars.WaitForAssertion(() => Assert.Contains("신규버전 릴리즈!", Snackbars.Markup));
            Snackbars.Find(".mud-snackbar").Click();
            Snackbars.WaitForAssertion(() => JSInterop.VerifyInvoke("window.location.reload"));
        }
    }
}
