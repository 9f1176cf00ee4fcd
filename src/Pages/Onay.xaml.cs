using Microsoft.Maui.Controls;
using System.Net.Http.Json;
using Microsoft.Maui.Storage;
using CommunityToolkit.Maui;
using System.Text.Json;


namespace MideTra.Pages
{
    /// <summary>
    /// Shape of the server's version reply; the app reads Versiyon from it as the current app
    /// version.
    /// </summary>
    public class VersionResponse
    {
        public string Versiyon { get; set; }
    }



    /// <summary>
    /// Holds only company and user name from the last sign-in; the password is never kept here.
    /// </summary>
    public class LastLoginInfo
    {

        public string SirketAdi { get; set; }
        public string KullaniciAdi { get; set; }
    }

    public class LoginRequest
    {
        public string SirketAdi { get; set; }
        public string KullaniciAdi { get; set; }
        public string Sifre { get; set; }
    }

}
