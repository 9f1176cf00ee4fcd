/*
 * Wraps one nullable BAKIYE JSON value, so an absent or null key yields null rather than 0.
 */
using System.Text.Json.Serialization;

namespace MideTra.Models
{
    public class BakiyeModel
    {

        [JsonPropertyName("BAKIYE")]
        public double? Bakiye { get; set; }

    }
}
