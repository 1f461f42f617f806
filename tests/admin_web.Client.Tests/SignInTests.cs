/*
 * Drives the rendered Login page the way a user would and checks the outcome. It checks where the
 * browser navigates and what the auth state provider reports. A correct staff login must reach the
 * site root with the products-view permission claim. A wrong password must show the server's
 * message, stay on /login and leave no one authenticated.
 */
using admin_web.Client.Infrastructure.Authentication;
using admin_web.Client.Pages.Authentication;
using admin_web.Shared.Constants.Permission;
using Bunit;
using Microsoft.AspNetCore.Components;

namespace admin_web.Client.Tests
{
    public class SignInTests : AppTest
    {
        /// <summary>
        /// Depends on the form's input order: the first input is the email and the second is the
        /// password.
        /// </summary>
        private IRenderedComponent<Login> SubmitLogin(string email, string password)
        {
            var cut = Render<Login>();
            cut.FindAll("input")[0].Change(email);
            cut.FindAll("input")[1].Change(password);
            cut.Find("form").Submit();
            return cut;
        }

        [Fact]
        public async Task SigningInWithTheAccountLandsOnTheDashboardWithThePagesPermission()
        {
            var navigation = Get<NavigationManager>();
            navigation.NavigateTo("login");
            SubmitLogin(ServerConfig["StaffAccount:Email"], ServerConfig["StaffAccount:Password"]);
            // A successful login navigates to the base URI. Navigation happens asynchronously, so
            // the test polls for it.
            await WaitUntil(() => navigation.Uri == navigation.BaseUri);
            var user = (await Get<BlazorHeroStateProvider>().GetAuthenticationStateAsync()).User;
            Assert.True(user.Identity!.IsAuthenticated);
            // The permission claims come from the signed-in token. Products.View stands in here
            // for page access.
            Assert.True(user.HasClaim(Permissions.ClaimType, Permissions.Products.View));
        }

        [Fact]
        public async Task AWrongPasswordShowsTheServersMessageAndStaysSignedOut()
        {
            var navigation = Get<NavigationManager>();
            navigation.NavigateTo("login");
            var cut = SubmitLogin(ServerConfig["StaffAccount:Email"], "wrong");

            // The server's wrong-credentials text must appear in the page, so the UI shows the
            // server's message as sent.
            cut.WaitForAssertion(() => Assert.Contains("이메일 또는 비밀번호가 올바르지 않습니다.", cut.Markup));
            Assert.EndsWith("/login", navigation.Uri);
            Assert.False((await Get<BlazorHeroStateProvider>().GetAuthenticationStateAsync()).User.Identity!.IsAuthenticated);
        }

        /// <summary>
        /// Polls at most 100 times with 50 ms delays, about 5 seconds. The final assert turns a
        /// timeout into a test failure rather than a silent pass.
        /// </summary>
        private static async Task WaitUntil(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++) await Task.Delay(50);
            Assert.True(condition());
        }
    }
}
