using Microsoft.Maui.Controls;
using MideTra.Models;
using MideTra.Pages.Carihesap;
using MideTra.Pages.Rapor;
using MideTra.Pages.Sayim;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using static System.Net.Mime.MediaTypeNames;
using ZXing.Rendering;
using Microsoft.Maui.ApplicationModel;
using MideTra.WebService;
using MideTra.Pages.Rapor.EvrakDetayRapor;
using MideTra.Pages.Rapor.DepoStokRapor;
using MideTra.Pages.Rapor.EvrakListesi;
using MideTra.Pages.Rapor.DepoStokRaporu;
using MideTra.Pages.DepoTransfer;
using static MideTra.Models.DepoTransferDetayModel;

namespace MideTra.Pages.Fatura;

public partial class HizliSatisFaturaPage : ContentPage
{
}
