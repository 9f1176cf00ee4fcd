using Newtonsoft.Json; // Newtonsoft.Json kütüphanesi için

namespace MideTra.Models
{
    public class UserModel
    {
        public string Id { get; set; }

        // API'den gelen "KULLANICIADI" anahtarını Name property'sine map et
        [JsonProperty("KULLANICIADI")]
        public string Name { get; set; }

        public string SirketAdi { get; set; }
    }
}
