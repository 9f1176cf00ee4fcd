/*
 * A plain data holder with settable string properties and two nullable doubles, with no logic or
 * validation of its own.
 */
using Microsoft.Maui.Controls.Maps;
using System.Text.Json;
using System.Net.Http.Json;


namespace MideTra.Pages
{
    public class PlasiyerKonumModel
    {
        public string PlasiyerKodu { get; set; }
        public string PlasiyerAdi { get; set; }
        /// <summary>
        /// Enlem and Boylam are nullable, so code reading them must handle a missing value before
        /// using it.
        /// </summary>
        public double? Enlem { get; set; }
        public double? Boylam { get; set; }
        public string MusteriKodu { get; set; }
        public string Unvan { get; set; }
    }
}
