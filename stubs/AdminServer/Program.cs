// Stand-in for the admin API server the client talks to: its sign-in token endpoint, the delivery back end, the
// address-search service, fare calculation, Excel export and the /signalRHub dashboard hub, over an in-memory store
// seeded from seed.json. It also serves the client's files.
using AdminServer;
using admin_web.Domain.Entities.UrbanDelivery;
using Microsoft.AspNetCore.SignalR;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSignalR();
builder.Services.AddSingleton(_ => Store.Load(Path.Combine(AppContext.BaseDirectory, "seed.json")));
var app = builder.Build();

var tokenKey = app.Configuration["Token:Key"];
app.Use(async (context, next) =>
{
    var path = context.Request.Path;
    if (path.StartsWithSegments("/api") && !path.StartsWithSegments("/api/identity/token"))
    {
        var header = context.Request.Headers.Authorization.ToString();
        if (!header.StartsWith("Bearer ") || !Rules.IsValidToken(header["Bearer ".Length..], tokenKey))
        {
            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            return;
        }
    }
    await next();
});

app.UseBlazorFrameworkFiles();
app.UseStaticFiles();
app.MapHub<DashboardHub>("/signalRHub");
app.MapApi();
app.MapFallbackToFile("index.html");
app.Run();

public partial class Program
{
}

namespace AdminServer
{
    /// <summary>
    /// Sends the dashboard's counts to a client that connects; <see cref="Notify"/> sends them to all after a change.
    /// </summary>
    public class DashboardHub : Hub
    {
        private readonly Store _store;

        public DashboardHub(Store store) => _store = store;

        public override async Task OnConnectedAsync()
        {
            DortevexDashboardModel model;
            lock (_store) model = Rules.Dashboard(_store, DateTime.Now);
            await Clients.Caller.SendAsync("SendDortevexDashboard", model);
        }

        public static async Task Notify(IHubContext<DashboardHub> hub, Store store)
        {
            DortevexDashboardModel model;
            lock (store) model = Rules.Dashboard(store, DateTime.Now);
            await hub.Clients.All.SendAsync("SendDortevexDashboard", model);
            await hub.Clients.All.SendAsync("UpdateDashboard");
        }
    }
}
