/*
 * Covers the start of the app: the API address is tested and saved, and login opens the route. A
 * refused address shows an error, and a working one is stored in the app database and leads to the
 * login page. A wrong password is refused. After a good login, the user name is in preferences and
 * the password is in secure storage.
 */
namespace MideTra.Tests;

[Collection("app")]
public class StartTests(AppFixture app)
{
    [Fact]
    public async Task ApiAddressIsTestedSavedAndLeadsToLogin()
    {
        // `ToLogin` can land on the login page or on the API settings. In the first case the
        // settings are opened from the login page.
        var screen = await app.ToLogin();
        if (!screen.Contains("(ApiSettingsPage)"))
        {
            await app.Do("tap API Ayarları");
            screen = await app.Do("show");
        }
        Assert.Contains("(ApiSettingsPage)", screen);

        // Nothing listens on loopback port 1, so the connection test must fail.
        await app.Do("type API URL http://127.0.0.1:1");
        var refused = await app.Do("tap Kaydet");
        Assert.Contains("Bağlantı Hatası", refused);
        await app.Do("answer Tamam");

        await app.Do("type API URL " + app.Url);
        Assert.Contains("Başarılı", await app.Do("tap Kaydet"));
        await app.Do("answer Tamam");
        Assert.Contains("(LoginPage)", await app.Do("show"));
        // The working address is saved as `ApiUrl` in the first `Settings` row of the app
        // database.
        Assert.Equal(app.Url, (await App.Database.Table<Models.Settings>().FirstAsync()).ApiUrl);
    }

    [Fact]
    public async Task LoginOpensTheRouteAndAWrongPasswordIsRefused()
    {
        var refused = await app.Login("ahmet", "yanlis");
        Assert.Contains("Geçersiz kullanıcı adı veya şifre", refused);
        await app.Do("answer Tamam");
        Assert.Contains("(LoginPage)", await app.Do("show"));

        var screen = await app.Login("ahmet", "1234");
        Assert.Contains("(RotaPage)", screen);
        // The user name is kept in the plain preferences under "KullaniciAdi".
        Assert.Equal("ahmet", Microsoft.Maui.Storage.Preferences.Default.Get("KullaniciAdi", ""));
        // The salesperson's password goes to the secure storage, not to the plain preferences file.
        Assert.Equal("1234", await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync("PlasiyerSifre"));
        Assert.DoesNotContain("PlasiyerSifre", File.ReadAllText(Path.Combine(app.DataDir, "preferences.json")));
    }
}
