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
        Phone = await AndroidHost.Program.StartAsync(DataDir);
    }

    public Task<string> Do(string command) => Phone.DoAsync(command);

    /// <summary>Starts the app again as Android would (the saved settings stay); returns the first screen.</summary>
    public async Task<string> Restart()
    {
        Phone = await AndroidHost.Program.StartAsync(DataDir);
        return await Do("show");
    }

    /// <summary>From the start to the login page, typing this server's address where the app asks for it.</summary>
    public async Task<string> ToLogin()
    {
        var screen = await Restart();
        if (screen.Contains("API Ayarları (ApiSettingsPage)"))
        {
            await Do("type API URL " + Url);
            await Do("tap Kaydet");
            await Do("answer Tamam");
            screen = await Do("show");
        }
        return screen;
    }

    /// <summary>From the start through the login page as the given user of company ANADOLU.</summary>
    public async Task<string> Login(string user, string password)
    {
        await ToLogin();
        await Do("pick Şirket Seç ANADOLU");
        await Do("type Kullanıcı Adı " + user);
        await Do("type Şifre " + password);
        return await Do("tap Giriş") + await Do("show");
    }

    public async Task DisposeAsync() => await Server.StopAsync();
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppFixture> { }
