using System.Text;
using System.Text.Json;
using MideTra.Models;
using MideTra.Pages;

namespace MideTra.Services
{
    /// <summary>
    /// Server calls shared by several pages: the login and the vehicle's last km. The address is
    /// ApiSettingsPage.APIURL; a failed call gives null, which the callers report.
    /// </summary>
    public class ApiService
    {
        public static ApiService Instance { get; } = new ApiService();

        private static readonly JsonSerializerOptions _options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        // POST api/Login with the request as JSON; the reply is the user's profile, null if refused.
        public async Task<LoginResponseModel> LoginAsync(LoginRequestModel loginData)
        {
            try
            {
                using (var client = new HttpClient { BaseAddress = new Uri(ApiSettingsPage.APIURL) })
                {
                    var jsonContent = new StringContent(JsonSerializer.Serialize(loginData), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync("api/Login", jsonContent);
                    if (!response.IsSuccessStatusCode)
                        return null;

                    var json = await response.Content.ReadAsStringAsync();
                    return JsonSerializer.Deserialize<LoginResponseModel>(json, _options);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Giriş hatası: " + ex.Message);
                return null;
            }
        }

        // GET api/Ziyaret/GetMaxAracKm; the reply is {"SONUC": the highest km saved for the user's vehicle}.
        public static async Task<int?> GetMAXAracKM(string kullaniciAdi, string lisansNumarasi, string sirketAdi)
        {
            try
            {
                using (var client = new HttpClient { BaseAddress = new Uri(ApiSettingsPage.APIURL) })
                {
                    client.DefaultRequestHeaders.Add("LisansNumarasi", lisansNumarasi);
                    var response = await client.GetAsync($"api/Ziyaret/GetMaxAracKm?kullaniciAdi={Uri.EscapeDataString(kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(sirketAdi ?? string.Empty)}");
                    if (!response.IsSuccessStatusCode)
                        return null;

                    var json = await response.Content.ReadAsStringAsync();
                    return JsonSerializer.Deserialize<MaxKmResult>(json, _options)?.SONUC;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Araç KM alınamadı: " + ex.Message);
                return null;
            }
        }
    }
}
