/*
 * Checks the partner list, the approval queue and the partner profile page against the server's
 * seeded partners. Ids reads the second cell of each row and sorts it, so the checks ignore row
 * order. Tests filter the list, withdraw a partner, approve one from its profile, open an unknown
 * profile and save profile edits. Saved values are checked again through the partner manager.
 */
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Partners;
using admin_web.Client.Pages.DortevexPartners;
using Bunit;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace admin_web.Client.Tests
{
    public class PartnerTests : AppTest
    {
        /// <summary>
        /// Signs in first, then renders the providers; the returned dialog provider is where
        /// confirmations appear.
        /// </summary>
        private async Task<IRenderedComponent<MudDialogProvider>> SignInWithProviders()
        {
            await SignInAsync();
            return RenderProviders();
        }

        private static string[] Ids<T>(IRenderedComponent<T> cut) where T : IComponent
            => Rows(cut).Select(r => r.QuerySelectorAll("td")[1].TextContent.Trim()).OrderBy(id => id).ToArray();

        [Fact]
        public async Task PartnersListsTheApprovedAndApprovalTheOthers()
        {
            await SignInWithProviders();
            var partners = Render<Partners>();
            // The partner list shows only approved partners, and the approval page shows the
            // others.
            partners.WaitForAssertion(() => Assert.Equal(new[] { "rider01", "rider02", "rider03" }, Ids(partners)));
            var approval = Render<PartnerApproval>();
            approval.WaitForAssertion(() => Assert.Equal(new[] { "rider04", "rider05" }, Ids(approval)));
            Assert.Contains("가입승인대기", Rows(approval, "rider04")[0].TextContent);

            // Input fires on every keystroke, so the filter applies without a blur or Enter.
            partners.FindComponents<MudTextField<string>>()[0].Find("input").Input("강남");
            partners.WaitForAssertion(() => Assert.Equal(new[] { "rider02" }, Ids(partners)));
            ClickMenuItem(Rows(partners)[0], "상세보기");
            // The detail item navigates by the partner's numeric id, which is 2 for rider02.
            Assert.EndsWith("/dortevex_partners/2", Get<NavigationManager>().Uri);
        }

        [Fact]
        public async Task WithdrawnPartnerShowsAsWithdrawnWithoutActions()
        {
            var dialogs = await SignInWithProviders();
            var cut = Render<Partners>();
            cut.WaitForAssertion(() => Assert.Equal(3, Rows(cut).Count));
            ClickMenuItem(Rows(cut, "rider03").Single(), "탈퇴처리");
            dialogs.WaitForAssertion(() => Assert.Contains("rider03 파트너를 삭제하시겠습니까?", dialogs.Markup));
            // Confirming the withdrawal in the dialog sends it to the server.
            Button(dialogs, "삭제").Click();

            // A withdrawn partner's row loses its action menu.
            cut.WaitForAssertion(() => Assert.Null(Rows(cut, "rider03").Single().QuerySelector(".mud-menu")));
            var row = Rows(cut).FindIndex(r => r.TextContent.Contains("rider03"));
            // The row index is reused for the checkboxes, which relies on one MudCheckBox per row
            // in row order.
            Assert.Equal("Y", cut.FindComponents<MudCheckBox<string>>()[row].Instance.Value);
        }

        [Fact]
        public async Task ApprovedInTheProfileThePartnerMovesFromApprovalToPartners()
        {
            await SignInWithProviders();
            // The profile is opened by the Id parameter as text.
            var profile = Render<PartnerProfile>(p => p.Add(c => c.Id, "4"));
            profile.WaitForAssertion(() => Assert.Contains("장예린 파트너 프로필", profile.Markup));
            var state = profile.FindComponent<MudSelect<string>>();
            Assert.Equal("가입승인대기", state.Instance.Value);
            // The select holds the display label, while the server stores the state as APPROVED.
            await state.InvokeAsync(() => state.Instance.ValueChanged.InvokeAsync("가입승인"));
            profile.FindAll("button").First(b => b.TextContent.Contains("Save Changes")).Click();
            Snackbars.WaitForAssertion(() => Assert.Contains("업데이트 성공", Snackbars.Markup));
            Assert.Equal("가입승인", profile.FindComponent<MudSelect<string>>().Instance.Value);

            // Read back through the manager, so the check does not rely on what the page shows.
            Assert.Equal("APPROVED", (await Get<IDortevexPartnerManager>().GetAsync("4")).Data.state);
            var approval = Render<PartnerApproval>();
            // Approval moves the partner off the approval page, leaving only rider05, and onto the
            // partner list.
            approval.WaitForAssertion(() => Assert.Equal(new[] { "rider05" }, Ids(approval)));
            var partners = Render<Partners>();
            partners.WaitForAssertion(() => Assert.Contains("rider04", Ids(partners)));
        }

        [Fact]
        public async Task AnUnknownPartnersProfileShowsTheServersAnswer()
        {
            await SignInWithProviders();
            // An id that matches no partner.
            var profile = Render<PartnerProfile>(p => p.Add(c => c.Id, "999"));
            Snackbars.WaitForAssertion(() => Assert.Contains("파트너를 찾을 수 없습니다: 999", Snackbars.Markup));
            // Once the spinner is gone the page shows no form, only the server's message.
            profile.WaitForAssertion(() => Assert.Empty(profile.FindAll(".mud-progress-circular")));
            Assert.Empty(profile.FindAll("input"));
        }

        [Fact]
        public async Task ProfileEditsAreSavedAndPhotosAndAgreementsShown()
        {
            await SignInWithProviders();
            var profile = Render<PartnerProfile>(p => p.Add(c => c.Id, "1"));
            profile.WaitForAssertion(() => Assert.Contains("한지호 파트너 프로필", profile.Markup));
            Assert.Contains("프로필 사진 없음", profile.Markup);
            var agreements = profile.FindComponents<MudCheckBox<string>>();
            // Seven agreement checkboxes, with the last two not agreed.
            Assert.Equal(new[] { "Y", "Y", "Y", "Y", "Y", "N", "N" }, agreements.Select(c => c.Instance.Value));

            var fields = profile.FindComponents<MudTextField<string>>();
            // Fields 0, 1 and 4 are the first name, mobile phone and memo, as the read-back below
            // confirms.
            await fields[0].InvokeAsync(() => fields[0].Instance.ValueChanged.InvokeAsync("한지호2"));
            await fields[1].InvokeAsync(() => fields[1].Instance.ValueChanged.InvokeAsync("010-9999-0001"));
            await fields[4].InvokeAsync(() => fields[4].Instance.ValueChanged.InvokeAsync("야간 가능"));
            // There are several Save Changes buttons; this takes the last one.
            profile.FindAll("button").Last(b => b.TextContent.Contains("Save Changes")).Click();
            Snackbars.WaitForAssertion(() => Assert.Contains("업데이트 성공", Snackbars.Markup));

            var saved = (await Get<IDortevexPartnerManager>().GetAsync("1")).Data;
            Assert.Equal(("한지호2", "010-9999-0001", "야간 가능"), (saved.first_name, saved.mobile_phone, saved.memo));
        }
    }
}
