using admin_web.Client;
using admin_web.Client.Infrastructure.Extensions;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;

// Starts the WebAssembly client: mounts App into #app and HeadOutlet after head, registers the
// client services for the host base address, then runs.
var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");
builder.Services.AddClientServices(builder.HostEnvironment.BaseAddress);
await builder.Build().RunAsync();
