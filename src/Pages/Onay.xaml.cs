/*
 * Declares two plain data classes with only auto-properties: one holds the single string Versiyon,
 * the other holds SirketAdi, KullaniciAdi and Sifre.
 */
using Microsoft.Maui.Controls;
using System.Net.Http.Json;
using Microsoft.Maui.Storage;
using System.Text.Json;


namespace MideTra.Pages
{
    public class VersionResponse
    {
        public string Versiyon { get; set; }
    }



    public class LoginRequest
    {
        public string SirketAdi { get; set; }
        public string KullaniciAdi { get; set; }
        public string Sifre { get; set; }
    }

}
