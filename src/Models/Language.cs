/*
 * Holds three strings, Name, Flag and LanguageCode, all null until set.
 */
namespace MideTra.Models
{
    public class Language
    {
        public string Name { get; set; }
        public string Flag { get; set; }
        public string LanguageCode { get; set; }
    }
}
