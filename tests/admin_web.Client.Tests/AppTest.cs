using AngleSharp.Dom;
using admin_web.Client.Infrastructure.Extensions;
using admin_web.Client.Infrastructure.Managers.Identity.Authentication;
using Blazored.LocalStorage;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;

namespace admin_web.Client.Tests
{
    /// <summary>
    /// Renders the client's components with the services Program.cs registers, against the server stand-in
    /// started on a loopback port (a fresh store for each test).
    /// </summary>
    public abstract class AppTest : BunitContext, IAsyncLifetime
    {
        protected readonly WebApplicationFactory<Program> Server = new();

        protected readonly MemoryLocalStorage LocalStorage = new();

        static AppTest()
        {
            // A test's server and the page share two cores: allow the server time to answer.
            BunitContext.DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        }

        protected AppTest()
        {
            Server.UseKestrel(0);
            Server.StartServer();
            var baseAddress = Server.ClientOptions.BaseAddress.ToString();
            JSInterop.Mode = JSRuntimeMode.Loose;
            Services.AddClientServices(baseAddress);
            Services.AddSingleton<ILocalStorageService>(LocalStorage);
            Services.AddSingleton<NavigationManager>(new TestNavigationManager(baseAddress));
        }

        protected IConfiguration ServerConfig => Server.Services.GetRequiredService<IConfiguration>();

        protected T Get<T>() => Services.GetRequiredService<T>();

        /// <summary>
        /// Signs in with the staff account, as the sign-in page does.
        /// </summary>
        protected async Task SignInAsync()
        {
            var result = await Get<IAuthenticationManager>().Login(ServerConfig["StaffAccount:Email"], ServerConfig["StaffAccount:Password"]);
            Assert.True(result.Succeeded, string.Join(" ", result.Messages));
        }

        /// <summary>
        /// The providers MainLayout renders, so that dialogs, popovers and snackbars show.
        /// </summary>
        protected IRenderedComponent<MudDialogProvider> RenderProviders()
        {
            Popovers = Render<MudPopoverProvider>();
            Snackbars = Render<MudSnackbarProvider>();
            return Render<MudDialogProvider>();
        }

        protected IRenderedComponent<MudPopoverProvider> Popovers { get; private set; }

        protected IRenderedComponent<MudSnackbarProvider> Snackbars { get; private set; }

        /// <summary>
        /// The table rows of a rendered page that contain the text.
        /// </summary>
        protected static List<IElement> Rows<T>(IRenderedComponent<T> cut, string text = "") where T : IComponent
            => cut.FindAll("tbody tr.mud-table-row").Where(r => r.TextContent.Contains(text)).ToList();

        /// <summary>
        /// Opens the row's action menu and clicks the item.
        /// </summary>
        protected void ClickMenuItem(IElement row, string item)
        {
            row.QuerySelector(".mud-menu button")!.Click();
            Popovers.WaitForAssertion(() => Assert.Contains(item, Popovers.Markup));
            Popovers.FindAll(".mud-popover-open .mud-list-item").Single(e => e.TextContent.Trim() == item).Click();
        }

        protected static IElement Button<T>(IRenderedComponent<T> cut, string text) where T : IComponent
            => cut.FindAll("button").Single(b => b.TextContent.Trim() == text);

        /// <summary>
        /// Types into the autocomplete at the index (of the inputs in the component) and picks the suggestion containing the item text.
        /// </summary>
        protected void Pick<T>(IRenderedComponent<T> cut, int input, string text, string item) where T : IComponent
        {
            IElement Suggestion() => Popovers.FindAll(".mud-popover-open .mud-list-item").FirstOrDefault(e => e.TextContent.Contains(item));
            // A dialog still loading may reset the field after the first keystrokes: type again until the suggestion shows.
            for (var attempt = 0; ; attempt++)
            {
                if (attempt > 0) cut.FindAll("input")[input].Input("");
                cut.FindAll("input")[input].Input(text);
                try
                {
                    Popovers.WaitForAssertion(() => Assert.NotNull(Suggestion()), TimeSpan.FromSeconds(2));
                    break;
                }
                catch (Exception) when (attempt < 4) { }
            }
            Suggestion()!.Click();
        }

        /// <summary>
        /// Opens the details of the first row containing the row text (again, if a reload closed them) until they show the expected text.
        /// </summary>
        protected static void ShowDetails<T>(IRenderedComponent<T> cut, string rowText, string expected) where T : IComponent
            => cut.WaitForAssertion(() =>
            {
                if (!cut.Markup.Contains(expected)) Rows(cut, rowText).First().QuerySelector("button")!.Click();
                Assert.Contains(expected, cut.Markup);
            });

        Task IAsyncLifetime.InitializeAsync() => Task.CompletedTask;

        /// <summary>
        /// MudBlazor's services dispose only asynchronously; xunit calls this before Dispose.
        /// </summary>
        async Task IAsyncLifetime.DisposeAsync()
        {
            await DisposeAsync();
            await Server.DisposeAsync();
        }
    }

    public class TestNavigationManager : NavigationManager
    {
        public TestNavigationManager(string baseUri) => Initialize(baseUri, baseUri);

        protected override void NavigateToCore(string uri, NavigationOptions options)
        {
            Uri = ToAbsoluteUri(uri).ToString();
            NotifyLocationChanged(false);
        }
    }
}
