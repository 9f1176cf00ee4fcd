/*
 * Plain data carrier for a login request; no property is validated here.
 */
namespace MideTra.Services
{
    public class LoginRequestModel
    {
        public string KullaniciAdi { get; set; }
        public string Sifre { get; set; }
        public string SirketAdi { get; set; }
    }
}
