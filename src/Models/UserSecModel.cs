/*
 * Holds one user name bound by Newtonsoft.Json to the KULLANICIADI key.
 */
using Newtonsoft.Json;

namespace MideTra.Models
{
    public class UserSecModel
    {
        [JsonProperty("KULLANICIADI")]
        public string KULLANICIADI { get; set; }
    }
}
