/*
 * Cash register entry labelled by its code and an optional name.
 */
namespace MideTra.Models
{
    public class KasaModel
    {
        public string KODU { get; set; }  
        public string ADI { get; set; } 

        /// <summary>
        /// With KODU "01" and ADI "Merkez" this gives "01 - Merkez"; a null, empty or blank ADI
        /// gives just the code.
        /// </summary>
        public string Display =>
            string.IsNullOrWhiteSpace(ADI)
                ? KODU
                : $"{KODU} - {ADI}";

        public override string ToString() => Display;
    }
}
