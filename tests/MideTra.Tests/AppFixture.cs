// Starts the API server in-process on a free port and the phone host's start-up, as the program starts.
using AndroidHost;
using ApiServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace MideTra.Tests;

public sealed class AppFixture : IAsyncLifetime
{
    public WebApplication Server { get; private set; }
    public string Url { get; private set; }
    public Phone Phone { get; private set; }
    public string DataDir { get; } = Path.Combine(Path.GetTempPath(), "midetra-tests-" + Guid.NewGuid().ToString("N"));
    public Store Store => Server.Services.GetRequiredService<Store>();

    public async Task InitializeAsync()
    {
        Server = ApiHost.Create(["--urls", "http://127.0.0.1:0"]);
        await Server.StartAsync();
        Url = Server.Urls.First();
        Phone = await Program.StartAsync(DataDir);
    }

    public Task<string> Do(string command) => Phone.DoAsync(command);

    public async Task DisposeAsync() => await Server.StopAsync();
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppFixture> { }
