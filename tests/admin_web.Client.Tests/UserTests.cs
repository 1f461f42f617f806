/*
 * Tests the user administration pages by rendering them after sign-in and driving them against the
 * running server. The pages cover the user list with search, withdrawal and the link to a user's
 * page, and the profile editor. They also cover an unknown user id and point charging with its
 * history table. The tests read results back through the UI or, for the profile save, through the
 * user manager, so they show that changes reach the server.
 */
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Users;
using admin_web.Client.Pages.DortevexSettlement;
using admin_web.Client.Pages.DortevexUsers;
using Bunit;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace admin_web.Client.Tests
{
    public class UserTests : AppTest
    {
        /// <summary>
        /// Renders the dialog provider before the page so confirmation and charge dialogs have a
        /// host. It then waits until the seeded number of rows has loaded.
        /// </summary>
        private async Task<(IRenderedComponent<MudDialogProvider> Dialogs, IRenderedComponent<T> Page)> Open<T>(int rows) where T : IComponent
        {
            await SignInAsync();
            var dialogs = RenderProviders();
            var cut = Render<T>();
            cut.WaitForAssertion(() => Assert.Equal(rows, Rows(cut).Count));
            return (dialogs, cut);
        }

        [Fact]
        public async Task UsersAreListedSearchedAndOpened()
        {
            var (_, cut) = await Open<Users>(5);
            cut.FindComponent<MudTextField<string>>().Find("input").Input("강남");
            // The search term must narrow five users down to the single row for lee02.
            cut.WaitForAssertion(() => Assert.Contains("lee02", Assert.Single(Rows(cut)).TextContent));
            ClickMenuItem(Rows(cut)[0], "상세보기");
            // "상세보기" navigates by user index, so lee02 maps to /dortevex_users/2.
            Assert.EndsWith("/dortevex_users/2", Get<NavigationManager>().Uri);
        }

        [Fact]
        public async Task WithdrawnUserShowsAsWithdrawn()
        {
            var (dialogs, cut) = await Open<Users>(5);
            ClickMenuItem(Rows(cut, "choi04").Single(), "탈퇴처리");
            dialogs.WaitForAssertion(() => Assert.Contains("choi04 사용자를 삭제하시겠습니까?", dialogs.Markup));
            Button(dialogs, "삭제").Click();

            // Once withdrawn, the row loses its action menu. The test waits on that before reading
            // the flag.
            cut.WaitForAssertion(() => Assert.Null(Rows(cut, "choi04").Single().QuerySelector(".mud-menu")));
            var row = Rows(cut).FindIndex(r => r.TextContent.Contains("choi04"));
            // Picks the checkbox by the row's position, which assumes one withdrawal checkbox per
            // row in row order. Its value "Y" marks the user as withdrawn.
            Assert.Equal("Y", cut.FindComponents<MudCheckBox<string>>()[row].Instance.Value);
        }

        [Fact]
        public async Task ProfileShowsTheUserAndSavesItsEdits()
        {
            await SignInAsync();
            RenderProviders();
            var cut = Render<UserProfile>(p => p.Add(c => c.Id, "1"));
            cut.WaitForAssertion(() => Assert.Contains("김민준 프로필", cut.Markup));
            Assert.Contains("kim01@mail.test", cut.Markup);

            var fields = cut.FindComponents<MudTextField<string>>();
            // The five text fields appear in a fixed order: name, phone, address, address detail
            // and memo.
            Assert.Equal(new[] { "김민준", "010-1111-0001", "서울 중구 세종대로 110", "3층", "단골" }, fields.Select(f => f.Instance.Value));
            // Values are changed through ValueChanged so the page's bindings update the same way
            // typing would.
            await fields[3].InvokeAsync(() => fields[3].Instance.ValueChanged.InvokeAsync("5층"));
            await fields[4].InvokeAsync(() => fields[4].Instance.ValueChanged.InvokeAsync("VIP"));
            Button(cut, "Save Changes").Click();
            Snackbars.WaitForAssertion(() => Assert.Contains("업데이트 성공", Snackbars.Markup));

            // The saved values are read back through the manager, so the test checks what the
            // server stored and not only the page state.
            var saved = (await Get<IDortevexUserManager>().GetAsync("1")).Data;
            Assert.Equal(("5층", "VIP"), (saved.address2, saved.memo));
        }

        [Fact]
        public async Task AnUnknownUsersProfileShowsTheServersAnswer()
        {
            await SignInAsync();
            RenderProviders();
            var cut = Render<UserProfile>(p => p.Add(c => c.Id, "999"));
            Snackbars.WaitForAssertion(() => Assert.Contains("사용자를 찾을 수 없습니다: 999", Snackbars.Markup));
            // Once the spinner is gone, loading has finished. No inputs may render for a user the
            // server does not know.
            cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".mud-progress-circular")));
            Assert.Empty(cut.FindAll("input"));
        }

        [Fact]
        public async Task ChargingPointsAddsAHistoryRowAndChangesTheBalance()
        {
            var (dialogs, cut) = await Open<UserPoint>(5);
            Rows(cut, "kim01").Single().Click();
            // Clicking the user's row loads that user's history. The seed holds one charge row and
            // one use row, two in total.
            cut.WaitForAssertion(() => Assert.Equal(2, Rows(cut, "충전").Count + Rows(cut, "사용").Count));
            Assert.Contains("정산이력(김민준, kim01@mail.test)", cut.Markup);

            ClickMenuItem(Rows(cut, "kim01").Single(), "포인트충전");
            // "Chrage" is the button's rendered label. The button stays disabled while the amount
            // is zero.
            dialogs.WaitForAssertion(() => Assert.True(Button(dialogs, "Chrage").HasAttribute("disabled")));
            var amount = dialogs.FindComponent<MudTextField<int>>();
            await amount.InvokeAsync(() => amount.Instance.ValueChanged.InvokeAsync(5000));
            dialogs.WaitForAssertion(() => Assert.False(Button(dialogs, "Chrage").HasAttribute("disabled")));
            Button(dialogs, "Chrage").Click();

            cut.WaitForAssertion(() => Assert.Equal(3, Rows(cut, "충전").Count + Rows(cut, "사용").Count));
            var latest = Rows(cut, "충전").First().QuerySelectorAll("td").Select(td => td.TextContent.Trim()).ToList();
            // The newest charge row is listed first. Its fifth and sixth cells hold the amount and
            // the resulting balance: 5000 added to the prior 18000 gives 23000.
            Assert.Equal(("5000", "23000"), (latest[4], latest[5]));
        }
    }
}
