/*
 * Code-behind for a tabbed page that edits one order header (_siparisNesnesiGenelBilgiler) and its
 * lines, with an invoice mode chosen by the AktifKullanici.Instance flags such as
 * YeniSiparisAcildiMi and YeniFaturaAcildiMi. Construction starts InitializeAsync, which picks the
 * source documents, clears the page and fills the customer, depot, currency and payment pickers
 * from MockData and the shared singleton. Picker and entry handlers write straight into the
 * header; the currency, term, payment-plan and special-code pickers also re-post the header
 * through Aktar and, on success, refresh the three TotalReport values. The save-type buttons run
 * the same chain: Aktar, the discount-limit check, the lower-limit warning in AltLimitIsle,
 * SiparisKaydetGetAsync and then the document number. A successful transfer in
 * AktarilanEvrakTasiyici switches to invoice mode and calls Start, which resets state and re-runs
 * initialization through RefreshView.
 */
using CommunityToolkit.Maui.Views;
using MideTra.Classes;
using MideTra.Functions;
using MideTra.Models;
using MideTra.Popops;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;
using ZXing.Net.Maui;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Threading.Tasks;
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Net.Http;
using MideTra.Classes.Filo;
using System.Text.Json;
using MideTra.Classes.SiparisSatirlari;
using System.Runtime.CompilerServices;
using MideTra.Classes.Kampanya;
using MideTra.Settings;
using static Microcharts.ChartEntry;
using Microsoft.Maui.Devices.Sensors;
using MideTra.Classes.FiloDurumu;
using MideTra.Classes.Konsinye;
using MideTra.Classes.KonsinyeDurumu;
using MideTra.QuickEntry;
using MideTra.Controls;
using MideTra.ClassFunctions.Filo;
using MideTra.ClassFunctions.FiloDurumu;
using MideTra.ClassFunctions.Siparis;
using System.Net;
using MideTra.ClassFunctions.SiparisSatirlari;
using System.Formats.Asn1;
using MideTra.ClassFunctions.FaturaFonksiyon;
using MideTra.Classes.Tahsilat;
using MideTra.Classes.TahsilatSatirlari;
using MideTra.Classes.Fatura;
using MideTra.Classes.ClassFunctions;


namespace MideTra.Pages;

public partial class SiparisPage : TabbedPage
{
    // Orijinal alanlar (UI)
    private Siparis siparis = AktifKullanici.Instance.Siparis;  // AktifKullanicitan alinmistir
    private SiparisGenelBilgiler _genelBilgiler = new();
    private List<SiparisSatirlari> _urunListesi = new();
    /// <summary>
    /// Written only by the camera scan handler. OnBarkodSearch returns early while this is null, so
    /// the barcode search popup opens only after at least one successful scan on this page
    /// instance.
    /// </summary>
    private string _barcode;  // Okutulan barkodun kaydedildiği alan
    /// <summary>
    /// Document number taken from the firm (FaturaNo, SiparisNo or KonsinyeNo) in CarileriDoldur.
    /// Its first character becomes the series and the rest the sequence. The save handlers compare
    /// it with the literal "O100" to choose the number format stored in NumaraTasiyici.
    /// </summary>
    private string numara;
    private int index = 1;
    private float _araToplam;
    private float _iskontoToplami;
    private float _kdvToplami;
    private float _genelToplam;
    /// <summary>
    /// Gate for re-initialization. It starts true, InitializeAsync sets it false when it finishes,
    /// and Start sets it true again just before calling RefreshView, so only a Start-triggered
    /// refresh reloads the page.
    /// </summary>
    private bool isLoad = true;
    private bool isTotalShow = true; // TotalView içinde olup olmadığı
    /// <summary>
    /// OnKampanyaSecClicked sets it to false. OnResimDetayiGosterClicked then forces the free-goods
    /// quantity entry to "0" instead of showing the line's campaign quantity.
    /// </summary>
    private bool isStokOrKampanya = false; // TotalView da sorgulanan nesnenin tipi  true: Stok  false: Kampanya
    // Orijinal alanlar (UI)
    private Siparis siparisNesnesi = AktifKullanici.Instance.Siparis;  // AktifKullanicitan alinmistir
    /// <summary>
    /// Header that every handler on this page reads and writes. CarileriDoldur points it at
    /// siparisNesnesi.siparisGenelBilgiler, and Start replaces it with a fresh instance.
    /// </summary>
    private SiparisGenelBilgiler _siparisNesnesiGenelBilgiler = new();
    /// <summary>
    /// Snapshot made with ToList from siparisNesnesi.SiparisSatirlari, so it sees new order lines
    /// only when re-copied (InitializeAsync, OnEkleSatirButtonClicked). A count above zero is what
    /// blocks changing the customer or depot in the picker handlers.
    /// </summary>
    private List<SiparisSatirlari> _siparisNesnesiUrunListesi = new();
    //Fatura Nesnesi
    private Fatura faturaNesnesi = AktifKullanici.Instance.Fatura;
    /// <summary>
    /// In invoice mode CarileriDoldur sets this to the invoice header and uses its customer special
    /// code to choose the selected customer.
    /// </summary>
    private FaturaGenelBilgiler _faturaNesnesiUrunGenelBilgiler=new();
    /// <summary>
    /// Copy of the invoice lines taken in InitializeAsync with ToList; later changes to the
    /// invoice's own collection do not show up here.
    /// </summary>
    private List<FaturaSatirlari> _faturaNesnesiUrunListesi = new();


    // Eklenen alanlar (Filo)
    private FiloFisi filoFisi = AktifKullanici.Instance.FiloFisi;
    /// <summary>
    /// In the shown code only its series and sequence are touched, cleared to empty strings in
    /// Start.
    /// </summary>
    private FiloGenelBilgiler _faaloGenelBilgiler = new();
    private ObservableCollection<FiloSatirlari> _guncellenenSatirlar = new();
    private ObservableCollection<FiloSatirlari> _eyuklenenSatirlar = new();

    // Eklenen alanlar (FiloDurumu)
    private FiloDurumuFisi filoDurumuFisi = AktifKullanici.Instance.FiloDurumuFisi;
    /// <summary>
    /// Replaced by a new instance in Start; nothing else in this page reads it.
    /// </summary>
    private FiloDurumuGenelBilgiler _filoDurumuGenelBilgiler = new();
    private ObservableCollection<FiloDurumuSatirlari> _guncellenenSatirlarDurumu = new();
    private ObservableCollection<FiloDurumuSatirlari> _eyukleneSatirlarDurumu = new();

    // Eklenen alanlar (Konsinye)
    private KonsinyeFaturasi _gelenKonsinyeFaturasi = AktifKullanici.Instance.GelenKonsinyeFaturasi;
    private KonsinyeGenelBilgiler konsinyeGenelBilgiler = new();
    private ObservableCollection<KonsinyeFaturaSatirlari> _guncellenenSatirlarKonsinye = new();
    private ObservableCollection<KonsinyeFaturaSatirlari> _eyuklenenSatirlarKonsinye = new();

    // Eklenen alanlar (KonsinyeDurumu)
    private KonsinyeDurumuFaturasi _gelenKonsinyeDurumuFaturasi = AktifKullanici.Instance.GelenKonsinyeDurumuFaturasi;
    private KonsinyeDurumuGenelBilgiler _konsinyeDurumuGenelBilgiler = new();
    private ObservableCollection<KonsinyeDurumuFaturaSatirlari> _guncellenenSatirlarKonsinyeDurumu = new();
    private ObservableCollection<KonsinyeDurumuFaturaSatirlari> _eyukleneSatirlarKonsinyeDurumu = new();

    // Eklenen alanlar (Tahsilat)
    private Tahsilat tahsilatNesnesi = AktifKullanici.Instance.Tahsilat; 
    private TahsilatGenelBilgiler _tahsilatNesnesiGenelBilgiler = new();
    //Alt Limit Uyari 
    bool _altLimitaTakildiMi;
    /// <summary>
    /// Starts as an already-completed true task so a save passes when no warning is needed.
    /// AltLimitIsle resets it to true on each call and swaps in the alert's task when it warns; the
    /// save handlers await it.
    /// </summary>
    Task<bool> _altLimitOnayi = Task.FromResult(true);

    /// <summary>
    /// Raised by RefreshView and by OnKopyalaButtonClicked; whoever subscribes from outside gets a
    /// signal that the page state was reset.
    /// </summary>
    public Action ViewRefreshed { get; set; }
    /// <summary>
    /// async void, so callers cannot await it. It raises ViewRefreshed first, then reloads only
    /// while isLoad is true. Start sets isLoad to true before calling this, which makes the reload
    /// run.
    /// </summary>
    private async void RefreshView()
    {
        // Subscribers are notified before the reload starts, so they observe the page still
        // holding its old data.
        ViewRefreshed?.Invoke(); // Yenilendi olayını tetikle

        // Listeyi tazele
        if (isLoad)
        {
            // InitializeAsync ends by setting isLoad to false, so a second refresh does nothing
            // unless Start runs again.
            await InitializeAsync();
            // By the time Start leads here, YeniFaturaAcildiMi is already true, so
            // AktarilanEvrakTasiyici skips Aktar. That stops the transfer–Start–refresh cycle
            // after one round.
            await AktarilanEvrakTasiyici();
        }
    }

    #region Evrak Açma Methodları

    /// <summary>
    /// Builds the visual tree, hides the status labels, clears the lower-limit flag and starts
    /// initialization. Constructors cannot await, so InitializeAsync keeps running after the
    /// constructor returns. Its exceptions are not observed here; CarileriDoldur and ClearPageAsync
    /// catch their own errors.
    /// </summary>
    public SiparisPage()
    {
        // Must run first; every later statement touches named UI elements that exist only after
        // the component tree is built.
        InitializeComponent();

        //Siparis nesnesindeki _siparisGenelBilgiler içeriyor.
        IptalLabel.IsVisible = false;
        // Shown again only by AktarilanEvrakTasiyici when invoice mode is active and the setting
        // AktarilanSiparisKapatilsin is "E".
        AktarildiLabel.IsVisible = false;
        YazdirildiLabel.IsVisible = false;

        // A fresh page starts with no lower-limit warning shown, so the first save that exceeds
        // the limit asks the user.
        _altLimitaTakildiMi = false;


        // isLoad is initialized to true, so on construction this branch is always taken.
        if (isLoad)
        {
            // Sayfa içeriğindeki temel initialize işlemleri
            InitializeAsync();
        }
    }

    #endregion

    #region Sayfa Tasarımı

    /// <summary>
    /// Fields for the page's labels, entries, pickers and buttons. The handlers below use them as
    /// the page's single view of the header fields.
    /// </summary>
    private Label IptalLabel;
    private Label AktarildiLabel;
    private Label YazdirildiLabel;
    private Label MusteriKoduLabel;
    private Label UnvanLabel;
    private Label AdresLabel;
    private Label IlIlceLabel;
    private Label BakiyeLabel;
    private Entry EvrakSeriEntry;
    private Entry EvrakSiraEntry;
    private DatePicker EvrakTarihiPicker;
    private DatePicker TeslimTarihiPicker;
    private Picker DepoPicker;
    private Picker DovizTipiPicker;
    private Picker OdemeTipiPicker;
    private DatePicker OdemeTarihiPicker;
    private Picker VadeGunPicker;
    private Picker OzelKodPicker;
    private Button ButtonStokSec;
    private SearchBar StokAramaBar;
    private ImageButton ImageKameraAc;
    private Image StokImage;
    private Label StokKoduLabel;
    private Label StokAdiLabel;
    private Label StokAciklamaLabel;
    private Entry FiyatLabel;
    private Entry KdvEntry;
    private Entry Iskonto1;
    private Entry Iskonto2;
    private Entry Iskonto3;
    private Entry Iskonto4;
    private Entry MiktarEntry;
    private Picker BirimKoduPicker;
    private Label StokAnaBirimi;
    private Entry MFMiktarEntry;
    private Entry AciklamaEntry;
    private Button ButtonSatirEkle;
    private Frame KampanyalarFrame;
    private CollectionView KampanyaCollectionView;
    private Button ButtonKaydet;
    private Button ButtonYazdir;
    private Button ButtonTahsilatAl;
    private Button ButtonEvrakSil;

    #endregion

    #region Setup Page Methods

    /// <summary>
    /// Chooses the document objects to edit, then clears and refills the page. ClearPageAsync must
    /// run before CarileriDoldur: it nulls the selected customer, and CarileriDoldur then chooses
    /// it again. The reverse order would wipe the new selection.
    /// </summary>
    private async Task InitializeAsync()
    {
        // The page itself becomes the binding source. Start and OnEkleSatirButtonClicked later
        // replace it with line collections.
        BindingContext = this;

        // Siparis varsa onun, yoksa yeni oluşturulanların gelmesini sağlıyoruz.
        siparisNesnesi = AktifKullanici.Instance.YeniSiparisAcildiMi ? siparis : AktifKullanici.Instance.Siparis;
        // ToList copies the line list. Lines added to the order later stay out of this list until
        // it is copied again.
        _siparisNesnesiUrunListesi = siparisNesnesi.SiparisSatirlari.ToList();
        
        // Konsinye varsa onun, yoksa yeni oluşturulanların gelmesini sağlıyoruz.
        _gelenKonsinyeFaturasi = AktifKullanici.Instance.YeniKonsinyeFaturasiAcildiMi
        ? AktifKullanici.Instance.GelenKonsinyeFaturasi
        : _gelenKonsinyeFaturasi;

        // KonsinyeDurumu varsa onun, yoksa yeni oluşturulanların gelmesini sağlıyoruz.
        _gelenKonsinyeDurumuFaturasi = AktifKullanici.Instance.YeniKonsinyeDurumuFaturasiAcildiMi
        ? AktifKullanici.Instance.GelenKonsinyeDurumuFaturasi
        : _gelenKonsinyeDurumuFaturasi;

        // Filo varsa onun, yoksa yeni oluşturulanların gelmesini sağlıyoruz.
        filoFisi = AktifKullanici.Instance.YeniFiloFisiAcildiMi
            ? AktifKullanici.Instance.FiloFisi
            : filoFisi;

        // FiloDurumu varsa onun, yoksa yeni oluşturulanların gelmesini sağlıyoruz.
        filoDurumuFisi = AktifKullanici.Instance.YeniFiloDurumuFisiAcildiMi
            ? AktifKullanici.Instance.FiloDurumuFisi
            : filoDurumuFisi;
        //Fatura varsa onu, yoksa yeni olusturulanların gelmesini sagliyoruz.
        faturaNesnesi = AktifKullanici.Instance.YeniFaturaAcildiMi
            ? faturaNesnesi
            : AktifKullanici.Instance.Fatura;
        // Taken after faturaNesnesi is chosen, so the copy comes from whichever invoice the flag
        // selected.
        _faturaNesnesiUrunListesi = faturaNesnesi.GelenFaturaSatirlari.ToList();

        // Tahsilat varsa onun, yoksa yeni oluşturulanların gelmesini sağlıyoruz.
        tahsilatNesnesi = AktifKullanici.Instance.YeniTahsilatAcildiMi 
            ? tahsilatNesnesi = AktifKullanici.Instance.Tahsilat 
            : AktifKullanici.Instance.Tahsilat;




        // Resets labels, entries, pickers and the selected customer before anything is filled in.
        await ClearPageAsync();
        // Fills customers and header pickers and, outside invoice mode, may transfer the order.
        await CarileriDoldur();
        // Completes synchronously; it only picks the first fleet slip from MockData.
        await FilolariDoldur();


        // Cleared last, so a RefreshView that fires during the awaits above would still see true.
        isLoad = false;
    }

    /// <summary>
    /// Builds the customer list, picks the selected customer from the invoice or order header, sets
    /// the document number and dates for a new order, and selects depot, currency, payment plan and
    /// term. Outside invoice mode it also calls AktarilanEvrakTasiyici. Any exception is turned
    /// into an alert, and the rest of the filling is then skipped.
    /// </summary>
    private async Task CarileriDoldur()
    {
        try
        {
            // Stays null only if MockData access throws; every branch below assigns a list.
            List<Cari>? cariList = null;

            // Siparis varsa onun, yoksa yeni oluşturulanların gelmesini sağlıyoruz.
            siparisNesnesi = AktifKullanici.Instance.YeniSiparisAcildiMi ? siparis : AktifKullanici.Instance.Siparis;

            // The list is narrowed only for a new order or a new consignment invoice, and not when
            // the order movement is Irsaliye.
            if (AktifKullanici.Instance.YeniSiparisAcildiMi || AktifKullanici.Instance.YeniKonsinyeFaturasiAcildiMi)
            {
                // Siparişteki seçili cariMusteri'yi bul
                // ve Liste içindeki cariMusteri'deki _Cari'yi getir
                if (OzelSiparisAyarlari.Instance.SiparistekiHareket
                     .Equals(OzelSiparisAyarlari.SiparistekiHareketIslem.Irsaliye))
                {
                    // For the Irsaliye movement every customer is offered, even on a new document.
                    cariList = MockData.Cariler.ToList();
                }
                else
                {
                    // Keeps customers whose Ozelkod equals the header customer's CariOzelkod. For
                    // example, a header customer with special code "K1" leaves only the "K1"
                    // customers. The header customer must be set at this point.
                    cariList = MockData.Cariler
                                .Where(c => c.Ozelkod == siparisNesnesi.siparisGenelBilgiler.CariMusteri.CariOzelkod)
                                .ToList();
                }
            }
            else
            {
                // Existing documents always get the full customer list.
                cariList = MockData.Cariler.ToList();
            }

            // Entry TextChanged olayını geçici olarak devre dışı bırak
            EvrakSiraEntry.TextChanged -= EvrakSiraEntry_TextChanged;

            // Fatura Nesnesinden gelenler varsa onlari gonderiyoruz.
            if (AktifKullanici.Instance.YeniFaturaAcildiMi)
            {   
                // In invoice mode the invoice header, not the order header, decides which customer
                // is selected.
                _faturaNesnesiUrunGenelBilgiler = faturaNesnesi.faturaGenelBilgiler;

                // Display property'si burada geliyor. Piker in text bu comboyaz başıp 
                AktifKullanici.Instance.SelectedMusteri = cariList
                    .FirstOrDefault(c => c.Ozelkod == _faturaNesnesiUrunGenelBilgiler.CariMusteri.CariOzelkod)
                    ?? cariList.FirstOrDefault();

                // The sequence entry's TextChanged handler is detached above, so these assignments
                // do not write back into the order header. For FaturaNo "F1024", the series
                // becomes "F" and the sequence "1024". A number shorter than one character would
                // make Substring throw.
                numara = AktifKullanici.Instance.Firma.FaturaNo;
                EvrakSiraEntry.Text = numara.Substring(1, numara.Length - 1);
                EvrakSeriEntry.Text = numara.Substring(0, 1);
            }
            // Siparis Nesnesinden gelenler varsa onlari gonderiyoruz.
            else
            {
                // Outside invoice mode the page edits the order's own header object, so later
                // handler writes change siparisNesnesi directly.
                _siparisNesnesiGenelBilgiler = siparisNesnesi.siparisGenelBilgiler;

                // Display property'si burada geliyor. Piker in text bu comboyaz başıp 
                AktifKullanici.Instance.SelectedMusteri = cariList
                    .FirstOrDefault(c => c.Ozelkod == _siparisNesnesiGenelBilgiler.CariMusteri.CariOzelkod)
                    ?? cariList.FirstOrDefault();

                // Sipariş Yeni ise Icinde bulunulan Ayın son gununu gonderiyoruz.
                if (AktifKullanici.Instance.YeniSiparisAcildiMi)
                {
                    // The current year and month are used to compute the default delivery date:
                    // the last day of the month, e.g. the 30th in a 30-day month.
                    var year = DateTime.Now.Year;
                    var month = DateTime.Now.Month;

                    // Ayın ilk gününü al
                    var firstDayOfMonth = new DateTime(year, month, 1);

                    // Ayın son gününü al
                    var lastDayOfMonth = new DateTime(year, month, DateTime.DaysInMonth(year, month));


                    if (AktifKullanici.Instance.YeniSiparisAcildiMi)
                    {
                        numara = AktifKullanici.Instance.Firma.SiparisNo;
                    }
                    // Checked after the order number. When both flags are set, the consignment
                    // number is the one split into series and sequence below.
                    if(AktifKullanici.Instance.YeniKonsinyeFaturasiAcildiMi)
                    {
                        numara = AktifKullanici.Instance.Firma.KonsinyeNo;
                    }
                    // Same split as in invoice mode: the first character is the series, the rest
                    // the sequence.
                    EvrakSiraEntry.Text = numara.Substring(1, numara.Length - 1);
                    EvrakSeriEntry.Text = numara.Substring(0, 1);

                    // The evrak date picker, the header's EvrakTarihi and its TeslimTarihi are set
                    // together, so the page and the header start out in agreement for a new order.
                    EvrakTarihiPicker.Date = DateTime.Now;

                    _siparisNesnesiGenelBilgiler.EvrakTarihi = DateTime.Now;
                    _siparisNesnesiGenelBilgiler.TeslimTarihi = lastDayOfMonth;

                    TeslimTarihiPicker.Date = lastDayOfMonth;
                }

                // Öyüklenen evrak Tasiyiciya Atama kısmı
                await AktarilanEvrakTasiyici();
            }

            // Passes the customer just chosen. CariBilgileriniGoster reads its fields without a
            // null check, so an empty customer list would raise an error here that the catch below
            // reports.
            CariBilgileriniGoster(AktifKullanici.Instance.SelectedMusteri);

            // Depot, currency and payment plan all follow one pattern: take the value whose code
            // matches the header, otherwise the first entry of the MockData list.
            var depolar = MockData.Depolar.ToList();

            DepoPicker.ItemsSource = depolar;
            AktifKullanici.Instance.SecilenDepo = depolar
                .FirstOrDefault(x => x.DepoKodu == siparisNesnesi.siparisGenelBilgiler.Depo.DepoKodu)
                ?? depolar.FirstOrDefault();
            // The picker is given the same object instance found in its ItemsSource, so the
            // selection can match by reference.
            if (AktifKullanici.Instance.SecilenDepo != null)
            {
                DepoPicker.SelectedItem = AktifKullanici.Instance.SecilenDepo;
            }
            else
            {
                DepoPicker.SelectedIndex = 0; // Seçili depo null ise varsayılan olarak ilk depoyu seç
            }
            var dovizler = MockData.Dovizler.ToList();
            DovizTipiPicker.ItemsSource = dovizler;
            // The match is on DovizKodu from the order header, even in invoice mode.
            AktifKullanici.Instance.SeciliDovizTipi = dovizler
                .FirstOrDefault(x => x.DovizKodu == siparisNesnesi.siparisGenelBilgiler.DovizKodu)
                ?? dovizler.FirstOrDefault();
            if (AktifKullanici.Instance.SeciliDovizTipi != null)
            {
                DovizTipiPicker.SelectedItem = AktifKullanici.Instance.SeciliDovizTipi;
            }
            else
            {
                DovizTipiPicker.SelectedIndex = 0; // Seçili döviz null ise varsayılan olarak ilk dövizi seç
            }
            var odemeplanlari = MockData.OdemePlanlari.ToList();

            OdemeTipiPicker.ItemsSource = odemeplanlari;
            
            // Fatura Nesnesinden gelenler varsa onlari gonderiyoruz.
            if (AktifKullanici.Instance.YeniFaturaAcildiMi)
            {
                AktifKullanici.Instance.SeciliOdemePlani = odemeplanlari
                .FirstOrDefault(x => x.Kod == faturaNesnesi.faturaGenelBilgiler.OdemeBilgileri.OdemeKodu)
                ?? odemeplanlari.FirstOrDefault();
            }
            // Siparis Nesnesinden gelenler varsa onlari gonderiyoruz.
            else
            {
                AktifKullanici.Instance.SeciliOdemePlani = odemeplanlari
                .FirstOrDefault(x => x.Kod == siparisNesnesi.siparisGenelBilgiler.OdemeBilgileri.OdemeKodu)
                ?? odemeplanlari.FirstOrDefault();
            }


            
            if (AktifKullanici.Instance.SeciliOdemePlani != null)
            {
                OdemeTipiPicker.SelectedItem = AktifKullanici.Instance.SeciliOdemePlani;
            }
            else
            {
                OdemeTipiPicker.SelectedIndex = 0;
            }
            
            // Fatura Nesnesinden gelenler varsa onlari gonderiyoruz.
            if (AktifKullanici.Instance.YeniFaturaAcildiMi)
            {
                // Eğer "vade" null ise, 0'ı seçili hale getir
                VadeGunPicker.SelectedItem = faturaNesnesi.faturaGenelBilgiler.Vade ?? "0";
                VadeGunPicker.SelectedIndex = VadeGunPicker.Items.IndexOf(faturaNesnesi.faturaGenelBilgiler.Vade);
                // Convert.ToDateTime takes the invoice's stored payment date. It throws if that
                // value cannot be converted, which ends up in the catch below.
                OdemeTarihiPicker.Date = Convert.ToDateTime(faturaNesnesi.faturaGenelBilgiler.OdemeBilgileri.OdemeTarihi);

                // In invoice mode the return-reason picker is given plain strings.
                // OnReturnPickerSelectedItemChanged only handles EvrakTip items, so a selection
                // from this list clears the header's return code.
                returnPicker.ItemsSource = new List<string>() { "Sason/Fazla Gelenler","Sason/Bozuk Gelenler","Hatali Gonderim",
                                                                                "Hasarli Gelenler","Termin Problemi","Iade Edilecek Stoklar"};

                // Selects the saved reason when the invoice's code equals one of the six strings;
                // otherwise nothing is selected.
                returnPicker.SelectedItem = faturaNesnesi.faturaGenelBilgiler.returnReasonCode;
            }

            // TextChanged olayını yeniden etkinleştir
            EvrakSiraEntry.TextChanged += EvrakSiraEntry_TextChanged;
        }
        catch (Exception ex)
        {
            // Covers any failure in the filling above. The TextChanged handler is re-attached only
            // on the success path.
            await Shell.Current.CurrentPage.DisplayAlert("Hata", $"Cari bilgileri y?klenirken hata: {ex.Message}", "Tamam");
        }
    }

    /// <summary>
    /// Writes the customer's title, address, code, city/district and balance into the labels, then
    /// colors the balance label by balance type. The parameter must be non-null because every field
    /// is read directly.
    /// </summary>
    private void CariBilgileriniGoster(Cari? cari)
    {
        UnvanLabel.Text = cari.Sunvan;
        // Address, district and city are joined with single spaces; an empty part leaves a double
        // space.
        AdresLabel.Text = $"{cari.Adres} {cari.Ilce} {cari.Il}";
        MusteriKoduLabel.Text = cari.Kod;
        IlIlceLabel.Text = $"{cari.Il}/{cari.Ilce}";
        // Balance and type are shown together, e.g. balance 1500 of type "A" becomes "1500 - A".
        BakiyeLabel.Text = $"{cari.Bakiye} - {cari.BakiyeTipi}";

        // Arkaplan rengini ayarlama
        switch (cari.BakiyeTipi)
        {
            case "A":
                BakiyeLabel.BackgroundColor = MauiColor.FromArgb("#FFD700");  // Altın sarı
                break;
            case "B":
                BakiyeLabel.BackgroundColor = MauiColor.FromArgb("#4CAF50");  // Yeşil
                break;
            default:
                BakiyeLabel.BackgroundColor = MauiColor.FromArgb("#87CEEB");  // Gök mavisi
                break;
        }
    }

    /// <summary>
    /// Returns an already-completed task. filoFisi becomes null when MockData has no fleet slips.
    /// </summary>
    private Task FilolariDoldur()
    {
        filoFisi = MockData.FiloFishajh.FirstOrDefault();

        return Task.CompletedTask;
    }



    #endregion

    #region Methodlar

    /// <summary>
    /// Called from the save handlers, which wait for the user's answer through _altLimitOnayi
    /// before saving. It only acts for sales-type movements (Satis).
    /// </summary>
    private async void AltLimitIsle(float iskontosuzAraToplam)
    {
        // Reset first, so every early return below leaves the save free to continue.
        _altLimitOnayi = Task.FromResult(true);
        // The warning applies only to the Satis order movement; every other movement returns at
        // once.
        if (!OzelSiparisAyarlari.Instance.SiparistekiHareket.Equals(OzelSiparisAyarlari.SiparistekiHareketIslem.Satis))
        {
            return;
        }

        // The limit comes from the customer info entry under "Cari|15". If that text does not
        // parse as a double, the check is skipped and the save proceeds.
        if (!double.TryParse(AktifKullanici.Instance.SelectedMusteri.CariBilgileri["Cari|15"], out var altLimitTutar))
        {
            return;
        }

        // The warning appears only when the amount is strictly above the limit. With a limit of
        // 1000, an amount of 1000 passes silently and 1000.01 triggers the prompt.
        if (iskontosuzAraToplam <= altLimitTutar)
        {
            return;
        }

        // Once the user has accepted the warning, later saves on this page are not asked again
        // until the flag is cleared.
        if (_altLimitaTakildiMi)
        {
            return;
        }

        // Set before the alert is shown, so a second save started while the dialog is open returns
        // early with the true task.
        _altLimitaTakildiMi = true;

        // The difference is printed with two decimals, e.g. 1250.5 - 1000 gives "250.50"; it is
        // always positive here.
        string limitFarki = (iskontosuzAraToplam - altLimitTutar).ToString("F2");

        // Assigned before the first await. An async void method runs synchronously up to that
        // await, so the caller that reads _altLimitOnayi right after calling this already sees the
        // dialog's task. Moving this assignment after an await would let the save skip the prompt.
        _altLimitOnayi = Shell.Current.CurrentPage.DisplayAlert(
            "Uyarı",
            $"{iskontosuzAraToplam} / {altLimitTutar}{Environment.NewLine}{limitFarki}  Alt limit üzerine çıkıldı. İskonto geçilsin mi?",
            "Tamam",
            "iptal"
        );

        // DisplayAlert resolves to true for "Tamam" and false for "iptal"; the save handler awaits
        // this same task.
        bool result = await _altLimitOnayi;

        if (!result)
        {
            // After a cancel, the flag is cleared so the next save asks again; after an accept, it
            // stays set.
            _altLimitaTakildiMi = false;
        }
    }

    /// <summary>
    /// Outside invoice mode, posts the order header with Aktar. On HTTP 200 it announces the
    /// transfer, switches the shared flag to invoice mode and calls Start to reload the page. It
    /// then marks the page as transferred and may disable it, depending on the
    /// AktarilanSiparisKapatilsin setting.
    /// </summary>
    private async Task AktarilanEvrakTasiyici()
    {
        //Siparisi Faturaya Puslama Methodları

        var response = AktifKullanici.Instance.YeniFaturaAcildiMi ? null : await Aktar();

        // response is null when Aktar is skipped or fails, and the null-conditional then makes the
        // comparison false.
        if (response?.StatusCode == HttpStatusCode.OK)
        {
            await Shell.Current.CurrentPage.DisplayAlert("Bilgilendirme", $"Sipariş Başarıyla Aktarıldı ", "Tamam.");
            // Must be set before Start: the reload Start triggers reads this flag to load invoice
            // data and to skip Aktar on the second pass.
            AktifKullanici.Instance.YeniFaturaAcildiMi = true;
            Start();
        }


        // Only the text is set here. The label stays hidden, as the constructor left it, unless
        // the branch below makes it visible.
        AktarildiLabel.Text = "AKTARILDI";

        if (AktifKullanici.Instance.YeniFaturaAcildiMi )
        {
            if (OzelSiparisAyarlari.Instance.AktarilanSiparisKapatilsin.Equals("E"))
            {
                AktarildiLabel.IsVisible = true;
                // Disabling the page blocks input on all its controls, so a closed transferred
                // order cannot be edited further.
                this.IsEnabled = false;
            }
        }
        

    }

    // TotalView ve o View in içindeki gözükecek labelin bilgisin set eden metod
    private async Task GetValueTotalView(int index, bool IsStok)
    {
        // Posts the current header to the order-info endpoint and parses the reply as JSON. It
        // stores BRUTTUTAR (for stock) or TUTAR (for campaign) into TotalReport.Value1, 2 or 3 by
        // index; any other index stores nothing. Every caller in this page passes true, so
        // BRUTTUTAR is the field read.
        try
        {



            HttpHelper httpHelper = new HttpHelper();

            var apiUrl = $"https://siparis-api.example/api/siparis/siparis_bilgisi_getir?firmano={AktifKullanici.Instance.Firma.FirmaNo}&normalac?k=x";

            var response = await httpHelper.PostAsync(apiUrl, _siparisNesnesiGenelBilgiler);

            if (response != null)
            {
                // An empty result text ends the method without touching any TotalReport value.
                if (string.IsNullOrEmpty(response.Result.ToString()))
                    return;

                string jsonString = response.Result.ToString();

                // A fresh TemizlikDTO is cached under its type name for five minutes before the
                // reply is parsed, whatever the reply holds.
                await CacheManager.SaveDataAsync(nameof(TemizlikDTO), new TemizlikDTO(), TimeSpan.FromMinutes(5));

                // JsonDocument.Parse throws on malformed text, and GetProperty throws when the
                // property is missing; both end in the alert below, and the report value keeps its
                // old content.
                var jsonResult = JsonDocument.Parse(jsonString);

                var fisParametresi = IsStok ? "BRUTTUTAR" : "TUTAR";

                if (index == 1)
                    TotalReport.Instance.Value1 = jsonResult.RootElement.GetProperty(fisParametresi).ToString();

                if (index == 2)
                    TotalReport.Instance.Value2 = jsonResult.RootElement.GetProperty(fisParametresi).ToString();

                if (index == 3)
                    TotalReport.Instance.Value3 = jsonResult.RootElement.GetProperty(fisParametresi).ToString();
            }
        }
        catch (Exception ex)
        {
            // Uses the page's own DisplayAlert, unlike most handlers here, which use
            // Shell.Current.CurrentPage.
            await DisplayAlert("Hata", $"İşlem başarısız: {ex.Message}", "Tamam");
        }

    }

    // Puslama Siparisi Faturaya Aktaralacak
    private async Task<HttpResponseMessage> Aktar()
    {
        // Builds the transfer payload from the order header and the selected customer, then posts
        // it to the transfer endpoint for the current firm. Any exception shows an alert and
        // returns null, so callers must handle a null response.
        try
        {
            // Amounts are formatted with "F2" and the en-US culture, so the decimal mark is always
            // a dot whatever the device culture: 1234.5 becomes "1234.50". Dates use the pattern
            // yyyy-MM-ddTHH:mm:ss. KurText takes the rate of the matching MockData currency, or
            // "1" when none matches. OzelAlanlar must hold the keys SatirAlan_1 to SatirAlan_5.
            var payload = new AktarFaturaDTO

            {
                FirmaNo = AktifKullanici.Instance.Firma.FirmaNo,
                CariKodu = siparisNesnesi.siparisGenelBilgiler.CariMusteri.CariKod,                          // EditableComboBox'dan selecteditem
                EvrakSeri = siparisNesnesi.siparisGenelBilgiler.EvrakSeri,                                  // Siparis nesnesinden gelecek.
                EvrakSira = siparisNesnesi.siparisGenelBilgiler.EvrakSira,                                  // Siparis nesnesinden gelecek.
                EvrakTarihi = siparisNesnesi.siparisGenelBilgiler.EvrakTarihi.ToString("yyyy-MM-ddTHH:mm:ss"),  // Picker dan gelecek.
                SOnCikFlag = "0",                                                   // Kullanım 0'da kalacak.
                TicaretKodu = "0",                                                   // Kullanım 0'da kalacak.
                ozelProperties = OzelSiparisAyarlari.Instance.OzelPropertiesOlustur(),// Confing dosylarından gelecek.
                Ozelkod = siparisNesnesi.siparisGenelBilgiler.CariMusteri.CariOzelkod,                              // Cari den gelecek
                Project = AktifKullanici.Instance.SelectedMusteri.Project,                                  // Cari den gelecek
                PlasiyerKodu = AktifKullanici.Instance.SelectedMusteri.PlasiyerKodu,                        // Cari den gelecek
                KabulTarihi = siparisNesnesi.siparisGenelBilgiler.SOnayTarihi.ToString("yyyy-MM-ddTHH:mm:ss"),  // Picker dan gelecek.
                KdvDahilFlag = AktifKullanici.Instance.SelectedMusteri.cariDigerBilgileri.KdvDahil,         // Cari den gelecek
                OdemePlanKodu = siparisNesnesi.siparisGenelBilgiler.OdemeBilgileri.OdemeKodu,               // Picker dan gelecek.
                OdemeGunu = siparisNesnesi.siparisGenelBilgiler.OdemeBilgileri.OdemeGunu,                   // Picker dan gelecek.
                OdemeTarihi = siparisNesnesi.siparisGenelBilgiler.OdemeBilgileri.OdemeTarihi.ToString("yyyy-MM-ddTHH:mm:ss"),                   // Picker dan gelecek.
                Notes1 = siparisNesnesi.siparisGenelBilgiler.SiparisNotlar,                                 // EditableComboBox gelecek.
                SiparisNotlar = siparisNesnesi.siparisGenelBilgiler.SiparisNotlar,                           // EditableComboBox gelecek.
                DepoKodu = siparisNesnesi.siparisGenelBilgiler.Depo.DepoKodu,                                       // Cari den gelecek
                KurText = MockData.Dovizler.FirstOrDefault(d => d.DovizKodu == siparisNesnesi.siparisGenelBilgiler?.DovizKodu)?.BKur.ToString() ?? "1", // Cari den gelecek
                DovizKodu = siparisNesnesi.siparisGenelBilgiler.DovizKodu,                                  // Cari den gelecek
                AraToplam = siparisNesnesi.siparisGenelBilgiler.AraToplam.ToString("F2", new CultureInfo("en-US")),                    // Sp tarafından verilecek.
                KdvToplami = siparisNesnesi.siparisGenelBilgiler.KDVToplami.ToString("F2", new CultureInfo("en-US")),                  // Sp tarafından verilecek.
                GenelToplam = siparisNesnesi.siparisGenelBilgiler.GenelToplam.ToString("F2", new CultureInfo("en-US")),                 // Sp tarafından verilecek.
                Iskonto1 = siparisNesnesi.siparisGenelBilgiler.Iskonto1.ToString("F2", new CultureInfo("en-US")),                      // Siparis nesnesinden gelecek.
                Iskonto2 = siparisNesnesi.siparisGenelBilgiler.Iskonto2.ToString("F2", new CultureInfo("en-US")),                      // Siparis nesnesinden gelecek.
                Iskonto3 = siparisNesnesi.siparisGenelBilgiler.Iskonto3.ToString("F2", new CultureInfo("en-US")),                      // Siparis nesnesinden gelecek.
                Iskonto4 = siparisNesnesi.siparisGenelBilgiler.Iskonto4.ToString("F2", new CultureInfo("en-US")),                      // Siparis nesnesinden gelecek.
                IskontoToplami = siparisNesnesi.siparisGenelBilgiler.IskontoToplami.ToString("F2", new CultureInfo("en-US")),   // Sp tarafından verilecek.
                YuvarlamaHes = "0",                                                         // Kullanımda 0 gelecek.
                SatirIskontoToplami = siparisNesnesi.siparisGenelBilgiler.IskontoToplami.ToString("F2", new CultureInfo("en-US")), // Sp tarafından verilecek.
                SicilNo = AktifKullanici.Instance.SelectedMusteri.SicilNo,                                  // Kullanımda "" gelecek.
                VarisYeri = AktifKullanici.Instance.SelectedMusteri.VarisYeri,                              // Cari den gelecek
                VarisKodu = AktifKullanici.Instance.SelectedMusteri.VarisKodu,                              // Cari den gelecek
                DovizSembol = siparisNesnesi.siparisGenelBilgiler.DovizSembol,                              // Cari den gelecek
                DovizTutari = siparisNesnesi.siparisGenelBilgiler.GenelToplam.ToString("F2", new CultureInfo("en-US")),         // Sp tarafından verilecek.
                SiparistoplamiIsk = siparisNesnesi.siparisGenelBilgiler.IskontoToplami.ToString("F2", new CultureInfo("en-US")), // Sp tarafından verilecek.
                SiparisAratoplam = siparisNesnesi.siparisGenelBilgiler.IskontosuzAraToplam.ToString("F2", new CultureInfo("en-US")),     // Sp tarafından verilecek.
                SiparisKDVToplam = siparisNesnesi.siparisGenelBilgiler.KDVToplami.ToString("F2", new CultureInfo("en-US")),           // Sp tarafından verilecek.
                SiparisGenelToplam = siparisNesnesi.siparisGenelBilgiler.GenelToplam.ToString("F2", new CultureInfo("en-US")),        // Sp tarafından verilecek.
                ElIleGirilmeli = "E",                                                   // Kullanımda "E" gelecek.
                GonderiAdresNo = "-1",                                                      // Kullanımda "-1" gelecek.
                GonderiAdresBaskaKodu = "",                                                 // Kullanımda "" gelecek.
                BasIskontoTutari = siparisNesnesi.siparisGenelBilgiler.Iskonto1.ToString("F2", new CultureInfo("en-US")),              // Siparis nesneden gelen kdvler genel iskonto'ya atanıyor.

                //EditableComboBox nesnesinden gelecek.
                OzelAlan_1 = siparisNesnesi.siparisGenelBilgiler.OzelAlanlar["SatirAlan_1"],
                OzelAlan_2 = siparisNesnesi.siparisGenelBilgiler.OzelAlanlar["SatirAlan_2"],
                OzelAlan_3 = siparisNesnesi.siparisGenelBilgiler.OzelAlanlar["SatirAlan_3"],
                OzelAlan_4 = siparisNesnesi.siparisGenelBilgiler.OzelAlanlar["SatirAlan_4"],
                OzelAlan_5 = siparisNesnesi.siparisGenelBilgiler.OzelAlanlar["SatirAlan_5"],

                //0'da kalacak.
                OdemeBittigiGun = "0",
                AutoDbLineInterestCalc = "0",
                SiradakiSiparisNo = "0"
            };

            // Query string ve headers hazırlanıyor
            HttpHelper httpHelper = new HttpHelper();

            // The firm number is the only query value; everything else travels in the posted body.
            var endpoint = $"https://siparis-api.example/api/siparis/siparisy?firmano={AktifKullanici.Instance.Firma.FirmaNo}";

            // The raw response is returned unchecked; callers test it with IsSuccessStatusCode,
            // StatusCode or HasError.
            var response = await httpHelper.PostAsync(endpoint, payload);

            return response;
        }
        catch (Exception ex)
        {
            await Shell.Current.CurrentPage.DisplayAlert("Hata", $"_Siparis Aktarılırken hata oluştu: {ex.Message}", "Tamam");
            // Returning null is the failure signal that AktarilanEvrakTasiyici and the picker
            // handlers test with ?.
            return null;
        }
    }

    #endregion

    #region Page Ölüyorsa Gerekli

    /// <summary>
    /// Resets the page for a new document. It clears the page, replaces the header, fleet and order
    /// objects, blanks the pickers and the return list, then sets isLoad and calls RefreshView so
    /// InitializeAsync runs again. async void, so AktarilanEvrakTasiyici continues without waiting
    /// for it.
    /// </summary>
    private async void Start()
    {
        await ClearPageAsync();

        // Temel nesneleri sıfırlıyoruz
        _siparisNesnesiGenelBilgiler = new SiparisGenelBilgiler();
        // Start replaces only the order and fleet-status headers; the invoice and consignment
        // state stays as it was.
        _filoDurumuGenelBilgiler = new FiloDurumuGenelBilgiler();

        // The list came from ToList, so clearing it leaves siparisNesnesi.SiparisSatirlari
        // untouched. An empty list also unlocks customer and depot changes.
        _siparisNesnesiUrunListesi.Clear();  // Listenin içini temizliyoruz, yeni bir liste oluşturmak yerine

        // A new Siparis replaces the page's own order, and its line list becomes the binding
        // source until InitializeAsync sets it back to this.
        siparis = new Siparis();
        // BindingContext'i yeniden ayarlıyoruz
        BindingContext = siparis.siparisSatirlari;


        filoFisi = new FiloFisi();

        filoDurumuFisi = new FiloDurumuFisi();

        // Only the series and sequence of the fleet header are blanked; the object itself is kept.
        _faaloGenelBilgiler.EvrakSeri = "";
        _faaloGenelBilgiler.EvrakSira = "";

        // SelectedItem'ları sıfırlıyoruz
        OdemeTipiPicker.SelectedItem = null;
        OzelKodPicker.SelectedItem = null;
        VadeGunPicker.SelectedItem = null;
        DovizTipiPicker.SelectedItem = null;
        DepoPicker.SelectedItem = null;

        // Refills the return picker with EvrakTip items, replacing any string list set in invoice
        // mode.
        SetReturnPickerAsync();
        // Must be set before RefreshView; otherwise RefreshView would only raise ViewRefreshed and
        // skip the reload.
        isLoad = true;
        RefreshView();
    }

    // Koyulan Nesnelerin Sıfırlayan ve Pagedeki Gelen Stokları Temizleyen Method
    public async Task ClearPageAsync()
    {
        // Resets every header control to its placeholder, blanks the totals and search bar and
        // shows the placeholder stock image. Errors are shown as an alert rather than thrown, so
        // callers that do not await it lose nothing.
        try
        {
            // Clears both the header customer and AktifKullanici.Instance.SelectedMusteri before
            // the label placeholders are written below.
            CariMusteriyiNullla();

            // Placeholders are written after CariMusteriyiNullla has blanked these labels, so they
            // are what the user sees.
            UnvanLabel.Text = "Ünvan";
            AdresLabel.Text = "Adres";
            MusteriKoduLabel.Text = "_Cari Kodu";
            IlIlceLabel.Text = "Il / Ilçe";
            BakiyeLabel.Text = "Bakiye: ";

            EvrakSeriEntry.Text = string.Empty;
            EvrakSiraEntry.Text = string.Empty;
            // Dates are reset to the current time rather than left empty; DatePicker always holds
            // a date.
            EvrakTarihiPicker.Date = DateTime.Now;
            TeslimTarihiPicker.Date = DateTime.Now;

            DepoPicker.SelectedItem = null;
            DovizTipiPicker.SelectedItem = null;
            OdemeTipiPicker.SelectedItem = null;
            OdemeTarihiPicker.Date = DateTime.Now;
            VadeGunPicker.SelectedItem = null;
            OzelKodPicker.SelectedItem = null;
            // Rebuilds the six EvrakTip reasons, so the return picker never stays empty after a
            // clear.
            SetReturnPickerAsync();


            // Başlık ve toplamları sıfırlayın
            AraToplamLabel.Text = "0.00";
            KdvToplamLabel.Text = "0.00";
            GenelToplamLabel.Text = "0.00";

            // Barkod alanını da temizleyin
            StokAramaBar.Text = "";


            // Resmi de sıfırla
            StokImage.Source = "noproductmavi.png";



            if (AktifKullanici.Instance.SelectedMusteri != null)
            {
                _siparisNesnesiGenelBilgiler.CariMusteri = AktifKullanici.Instance.SelectedMusteri;
            }

        }
        catch (Exception ex)
        {
            await Shell.Current.CurrentPage.DisplayAlert("Hata", $"Evrak temizlenirken hata oluştu: {ex.Message}", "Tamam");
        }
    }


    /// <summary>
    /// Blanks series, sequence, customer, notes and totals in the header and clears the line
    /// snapshot. There is no await inside, so the work finishes synchronously before the returned
    /// task completes.
    /// </summary>
    private async Task ClearNesne()
    {
        // _siparisGenelBilgiler item'larını sıfırlayalım.
        _siparisNesnesiGenelBilgiler.EvrakSeri = "";
        _siparisNesnesiGenelBilgiler.EvrakSira = "";

        CariMusteriyiNullla();
        _siparisNesnesiGenelBilgiler.SiparisNotlar = "";
        _siparisNesnesiGenelBilgiler.AraToplam = 0.0f;
        _siparisNesnesiGenelBilgiler.KDVToplami = 0.0f;
        _siparisNesnesiGenelBilgiler.GenelToplam = 0.0f;

        // Clearing these selections raises their change handlers. The return handler either alerts
        // (when no customer is set) or clears the reason fields.
        chosenPicker.SelectedItem = null;
        returnPicker.SelectedItem = null;
    

        // The payment day resets to "0", not empty, so a later save does not count it as a missing
        // field.
        _siparisNesnesiGenelBilgiler.OdemeBilgileri.OdemeGunu = "0";

        // _siparisSatirLari'ndaki item'ları sıfırlayalım.
        _siparisNesnesiUrunListesi.Clear();
    }

    #endregion

    #region Page Event , Listener  


    // Cari selecteditem değiştiğinde yapılacak işlem
    private void OnSelectedItemChanged(object sender, EventArgs e)
    {
        // The sender is cast directly, so this handler must be attached only to a Picker.
        var picker = (Picker)sender;
        // The branches below use AktifKullanici.Instance.SelectedMusteri rather than this local,
        // so the picker's value has to reach the shared instance through the binding.
        var selectedMusteri = picker.SelectedItem as Cari;

        // Cari değişirse çalışacak
        if (AktifKullanici.Instance.SelectedMusteri != null)
        {
            // Fatura Nesnesinden gelen degeri _siparisGenelBilgileri ne atıp ona göre pageyi haritalıyor!
            if (AktifKullanici.Instance.YeniFaturaAcildiMi)
            {
                // Once the order has lines, the customer is locked: the previous header customer
                // is restored and the depot picker is reset to the header's depot.
                if (_siparisNesnesiUrunListesi.Count > 0)
                {
                    // The alert task is discarded so the handler can restore the selection
                    // synchronously without waiting for the user.
                    _ = Shell.Current.CurrentPage.DisplayAlert("Uyarı", "Sipariş Evrakındaki Cari'yi Değiştiremezsiniz", "Tamam");

                    // Cari musteri nesneleri eski haline geitiriyoruz
                    AktifKullanici.Instance.SelectedMusteri = _siparisNesnesiGenelBilgiler.CariMusteri;

                    // Depo Picker'daki seçimini silip ilk açtığındaki haline getirip.
                    DepoPicker.SelectedItem = MockData.Depolar
                    .FirstOrDefault(x => x.DepoKodu == _siparisNesnesiGenelBilgiler.Depo.DepoKodu)
                    ?? AktifKullanici.Instance.Firma.Depolar.FirstOrDefault();
                }
                else
                {
                    // Cari musteri nesneleri yeniden setleniyor
                    _siparisNesnesiGenelBilgiler.CariMusteri = AktifKullanici.Instance.SelectedMusteri;

                    // Cari nesnesi değiştiği için pagedeki bilgileri değiştiriyoruz.
                    CariBilgileriniGoster(AktifKullanici.Instance.SelectedMusteri);

                    // The header's depot must be non-null here because the lookup below reads its
                    // DepoKodu.
                    _siparisNesnesiGenelBilgiler.Depo = AktifKullanici.Instance.SecilenDepo;


                    // Depo Picker'daki seçimini silip ilk açtığındaki haline getirip.
                    DepoPicker.SelectedItem = MockData.Depolar
                    .FirstOrDefault(x => x.DepoKodu == _siparisNesnesiGenelBilgiler.Depo.DepoKodu)
                    ?? AktifKullanici.Instance.Firma.Depolar.FirstOrDefault();
                }
            }



            // Siparis Nesnesinden gelen degeri _siparisGenelBilgileri ne atıp ona göre pageyi haritalıyor!
            else
            {
                // Kontrol list olan sipariş satırlarındaki listede item var mı diye kontrol ediyor.

                List<SiparisSatirlari> siparisSatirlariList = _siparisNesnesiUrunListesi;

                // Same lock as in invoice mode, but the depot lookup uses the firm's depot list
                // instead of MockData.
                if (siparisSatirlariList.Count > 0)
                {
                    _ = Shell.Current.CurrentPage.DisplayAlert("Uyarı", "Sipariş Evrakındaki Cari'yi Değiştiremezsiniz", "Tamam");

                    // Cari musteri nesneleri eski haline geitiriyoruz
                    AktifKullanici.Instance.SelectedMusteri = _siparisNesnesiGenelBilgiler.CariMusteri;

                    // Depo Picker'daki seçimini silip ilk açtığındaki haline getirip.
                    DepoPicker.SelectedItem = AktifKullanici.Instance.Firma.Depolar
                    .FirstOrDefault(x => x.DepoKodu == _siparisNesnesiGenelBilgiler.Depo.DepoKodu)
                    ?? AktifKullanici.Instance.Firma.Depolar.FirstOrDefault();
                }
                else
                {
                    // Cari musteri nesneleri yeniden setleniyor
                    _siparisNesnesiGenelBilgiler.CariMusteri = AktifKullanici.Instance.SelectedMusteri;

                    // Cari nesnesi değiştiği için pagedeki bilgileri değiştiriyoruz.
                    CariBilgileriniGoster(AktifKullanici.Instance.SelectedMusteri);

                    // The header adopts the shared depot; the picker then shows the matching firm
                    // depot or the firm's first depot.
                    _siparisNesnesiGenelBilgiler.Depo = AktifKullanici.Instance.SecilenDepo;


                    // Depo Picker'daki seçimini silip ilk açtığındaki haline getirip.
                    DepoPicker.SelectedItem = AktifKullanici.Instance.Firma.Depolar
                    .FirstOrDefault(x => x.DepoKodu == _siparisNesnesiGenelBilgiler.Depo.DepoKodu)
                    ?? AktifKullanici.Instance.Firma.Depolar.FirstOrDefault();
                }
            }
        }
    }

    // Depo selecteditem değiştiğinde yapılacak işlem
    private async void DepoPicker_SelectedIndexChanged(object sender, System.EventArgs e)
    {
        // The sender is cast directly, and a null selection (after a page clear) is tolerated by
        // the checks below.
        var picker = (Picker)sender;
        var selectedDepo = picker.SelectedItem as Depo;

        // In invoice mode a depot change is refused once lines exist. The header and picker are
        // put back to the shared depot, which still holds the previous choice.
        if (AktifKullanici.Instance.YeniFaturaAcildiMi)
        {
            if (_siparisNesnesiUrunListesi.Count > 0)
            {
                await Shell.Current.CurrentPage.DisplayAlert("Uyarı", "Sipariş Evrakındaki Depo'yu Değiştiremezsiniz", "Tamam");
                
                // SecilenDepo has not been updated from the picker yet, so this writes the
                // previous depot back into the header.
                _siparisNesnesiGenelBilgiler.Depo = AktifKullanici.Instance.SecilenDepo;

                AktifKullanici.Instance.SecilenDepo = MockData.Depolar
                    .FirstOrDefault(x => x.DepoKodu == _siparisNesnesiGenelBilgiler.Depo.DepoKodu)
                    ?? AktifKullanici.Instance.Firma.Depolar.FirstOrDefault();

                if (AktifKullanici.Instance.SecilenDepo != null)
                {
                    DepoPicker.SelectedItem = AktifKullanici.Instance.SecilenDepo;
                }
                else
                {
                    DepoPicker.SelectedIndex = 0; // Seçili depo null ise varsayılan olarak ilk depoyu seç
                }
            }
            else
            {
                // A null selection keeps the previous shared depot, so clearing the picker never
                // empties the header's depot.
                if (selectedDepo != null) AktifKullanici.Instance.SecilenDepo = selectedDepo;
                _siparisNesnesiGenelBilgiler.Depo = AktifKullanici.Instance.SecilenDepo;
            }
        }
        else
        {
            if (selectedDepo != null) AktifKullanici.Instance.SecilenDepo = selectedDepo;
            _siparisNesnesiGenelBilgiler.Depo = AktifKullanici.Instance.SecilenDepo;
        }

    }

    // Pickerdan DovizTipi seçildiğinde doğru currency'i set etmeye yarayan kısım
    private async void DovizTipiPicker_SelectedIndexChanged(object sender, EventArgs e)
    {
        // The sender is cast directly; the header's DovizKodu is read from the selected item
        // below.
        var picker = (Picker)sender;
        var selectedDovizTipi = picker.SelectedItem as Doviz;

        AktifKullanici.Instance.SeciliDovizTipi = selectedDovizTipi;
        _siparisNesnesiGenelBilgiler.DovizKodu = selectedDovizTipi.DovizKodu;

        // The header is re-posted after each currency change. Only a 2xx response refreshes the
        // three totals, one after another.
        var response = await Aktar();

        if (response?.IsSuccessStatusCode == true)
        {
            await GetValueTotalView(1, true);
            await GetValueTotalView(2, true);
            await GetValueTotalView(3, true);
        }
    }

    // Vade Gunu selecteditem değiştiğinde yapılacak işlem
    private async void VadeGunPicker_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Seçilen vadeyi al
        var selectedValue = VadeGunPicker.SelectedItem as string;

        // Seçilen değerin string olarak alındığından emin ol
        if (selectedValue != null)
        {
            // Vade values are stored as strings; the header's payment day takes the selected text
            // unchanged.
            _siparisNesnesiGenelBilgiler.OdemeBilgileri.OdemeGunu = selectedValue;
        }
        else
        {
            return;
        }

        // Same re-post and total refresh as the currency handler. A null selection returns before
        // any network call.
        var response = await Aktar();

        if (response?.IsSuccessStatusCode == true)
        {
            await GetValueTotalView(1, true);
            await GetValueTotalView(2, true);
            await GetValueTotalView(3, true);
        }
    }

    // Ödeme Plani selecteditem değiştiğinde yapılacak işlem
    private async void OdemeTipiPicker_SelectedIndexChanged(object sender, System.EventArgs e)
    {

        var picker = (Picker)sender;

        // Seçilen öğeyi al
        var selectedOdemePlani = picker.SelectedItem as OdemePlani;

        // A null selection, which ClearPageAsync and Start produce, leaves the header's payment
        // plan unchanged and sends nothing.
        if (selectedOdemePlani is null)
        {
            return;
        }

        // Siparişin ödeme planını güncelle

        _siparisNesnesiGenelBilgiler.OdemeBilgileri.OdemeKodu = selectedOdemePlani.Kod;

        var response = await Aktar();

        if (response?.IsSuccessStatusCode == true)
        {
            await GetValueTotalView(1, true);
            await GetValueTotalView(2, true);
            await GetValueTotalView(3, true);
        }
    }

    // Pickerdan OzelKod seçildiğinde doğru OzelKod'u set etmeye yarayan kısım
    private async void OzelKod_SelectedIndexChanged(object sender, EventArgs e)
    {
        var picker = (Picker)sender;

        // The type pattern also rejects null, so clearing the picker neither changes the header
        // nor calls the server.
        if (picker.SelectedItem is OzelKod selectedOzelKod)
        {
            _siparisNesnesiGenelBilgiler.OzelKodu = selectedOzelKod.Kod;

            var response = await Aktar();

            if (response?.IsSuccessStatusCode == true)
            {
                await GetValueTotalView(1, true);
                await GetValueTotalView(2, true);
                await GetValueTotalView(3, true);
            }
        }
    }

    // Pickerdan chosen seçildiğinde doğru _chosen'ı set etmeye yarayan kısım
    private async void OnChosenPickerSelectedItemChanged(object sender, EventArgs e)
    {
        // Güvenlik Kontrolü
        if (_siparisNesnesiGenelBilgiler.CariMusteri == null)
        {
            // The series picker needs a customer. Without one, the header series is blanked and
            // the picker's list is emptied, so the user must pick a customer before choosing a
            // series.
            await Shell.Current.CurrentPage.DisplayAlert("Uyarı", "Lütfen önce bir müşteri seçiniz.", "Tamam");

            // Cari nesnesi Null ise comboboxda boş bir item gönderdik.
            _siparisNesnesiGenelBilgiler.EvrakSeri = string.Empty;
            chosenPicker.ItemsSource = new List<string>();
            return;
        }

        var picker = sender as Picker;

        int index = picker.SelectedIndex;

        // The selected series string goes into the series entry; a null selection clears the
        // entry.
        EvrakSeriEntry.Text = picker.SelectedItem as string;

    }
    private async void OnReturnPickerSelectedItemChanged(object sender, EventArgs e)
    {
        // Güvenlik Kontrolü
        if (_siparisNesnesiGenelBilgiler.CariMusteri == null)
        {
            // Without a customer the list is emptied, which also removes any selected reason.
            await Shell.Current.CurrentPage.DisplayAlert("Uyarı", "Lütfen önce bir müşteri seçiniz.", "Tamam");

            // Cari nesnesi Null ise comboboxda boş bir item gönderdik.
            returnPicker.ItemsSource = new List<EvrakTip>();
            return;
        }

        var picker = sender as Picker;

        // Only EvrakTip items set the reason. When the picker holds plain strings, as in invoice
        // mode and before opening other pages, any selection falls to the else branch and clears
        // both fields.
        if (picker.SelectedItem is EvrakTip selectedReason)
        {
            // ReturnCode ve ReturnReasonText alanlarını güncelliyoruz
            _siparisNesnesiGenelBilgiler.returnReasonCode = selectedReason.ToString(); 
            // The code comes from the item's ToString and the text from its Value.
            _siparisNesnesiGenelBilgiler.ReturnReasonText = selectedReason.Value;
        }
        else
        {
            // Seçim yapılmamışsa 
            _siparisNesnesiGenelBilgiler.returnReasonCode="";
            _siparisNesnesiGenelBilgiler.ReturnReasonText = "";
        }
    }

    private void EvrakTarihiPicker_DateSelected(object sender, DateChangedEventArgs e)
    {
        DateTime selectedDate = e.NewDate;
        _siparisNesnesiGenelBilgiler.EvrakTarihi = selectedDate;

        // The approval date follows the evrak date; Aktar sends it as KabulTarihi.
        _siparisNesnesiGenelBilgiler.SOnayTarihi = selectedDate;
    }

    private void OdemeTarihiPicker_DateSelected(object sender, DateChangedEventArgs e)
    {
        DateTime selectedDate = e.NewDate;
        // Only the header's payment date changes; nothing is re-posted.
        _siparisNesnesiGenelBilgiler.OdemeBilgileri.OdemeTarihi = selectedDate;
    }

    private void TeslimTarihiPicker_DateSelected(object sender, DateChangedEventArgs e)
    {
        DateTime selectedDate = e.NewDate;
        _siparisNesnesiGenelBilgiler.TeslimTarihi = selectedDate;
    }

    #endregion

    #region Page Entry , Evrak No Entry , Tarih Methodları


    /// <summary>
    /// Runs synchronously despite its name. Each of the six reasons uses the same text as key and
    /// value, so the return code and text saved from it match.
    /// </summary>
    private void SetReturnPickerAsync()
    {
        // returnPicker'a farklı sayıda iade seçeneği ekliyoruz
        returnPicker.ItemsSource = new List<EvrakTip>
    {
        new EvrakTip("Sason/Fazla Gelenler","Sason/Fazla Gelenler"),
        new EvrakTip("Sason/Bozuk Gelenler","Sason/Bozuk Gelenler"),
        new EvrakTip("Hatali Gonderim","Hatali Gonderim"),
        new EvrakTip("Hasarli Gelenler","Hasarli Gelenler"),
        new EvrakTip("Termin Problemi","Termin Problemi"),
        new EvrakTip("Iade Edilecek Stoklar","Iade Edilecek Stoklar")
    };
    }

    /// <summary>
    /// Copies every change into the header's series. On null text it alerts, blanks the series and
    /// then awaits OrnekSiraOlustur.
    /// </summary>
    private async void EvrakSeriEntry_TextChanged(object? sender, TextChangedEventArgs e)
    {
        var picker = sender as Entry;

        if (picker.Text != null)
        {
            // Every keystroke overwrites the header series, so programmatic Text assignments
            // elsewhere also land here.
            _siparisNesnesiGenelBilgiler.EvrakSeri = picker.Text.ToString();
        }
        else
        {
            await Shell.Current.CurrentPage.DisplayAlert
                 ("Uyarı", "Evraka verilmesi uygun olmayan bir değer atandı.", "Tamam");
            picker.Text = null;
            _siparisNesnesiGenelBilgiler.EvrakSeri = string.Empty;



            await OrnekSiraOlustur();
        }
    }
    /// <summary>
    /// Same as the series handler without OrnekSiraOlustur. CarileriDoldur detaches this handler
    /// while it writes the number so its split does not go through here.
    /// </summary>
    private async void EvrakSiraEntry_TextChanged(object? sender, TextChangedEventArgs e)
    {
        var picker = sender as Entry;

        if (picker.Text != null)
        {
            _siparisNesnesiGenelBilgiler.EvrakSira = picker.Text.ToString();
        }
        else
        {
            await Shell.Current.CurrentPage.DisplayAlert
                 ("Uyarı", "Evraka verilmesi uygun olmayan bir değer atandı.", "Tamam");
            picker.Text = null;
            _siparisNesnesiGenelBilgiler.EvrakSira = string.Empty;
        }
    }

    #endregion

    #region PageButton Methodları

    /// <summary>
    /// Prepares the header before opening QuickEntryPage. It syncs the depot, fetches prices,
    /// writes series and sequence back into the entries, and realigns the shared customer, depot,
    /// currency, payment plan and special code with the header. Each lookup falls back to the first
    /// entry of the firm's list.
    /// </summary>
    private async void OnHizliEklePageAcClicked(object sender, EventArgs e)
    {

        // Baska bir method işlemleri öncelikli yapılıyor.
        if (AktifKullanici.Instance.YeniFaturaAcildiMi)
        {
            // With no lines, the shared depot follows the header. Once lines exist, the header
            // follows the shared depot, which is then re-resolved from MockData.
            if (_siparisNesnesiUrunListesi.Count == 0)
            {
                AktifKullanici.Instance.SecilenDepo = MockData.Depolar.FirstOrDefault(x => x.DepoKodu == _siparisNesnesiGenelBilgiler.Depo.DepoKodu)
                            ?? AktifKullanici.Instance.Firma.Depolar.FirstOrDefault();
            }
            else
            {
                _siparisNesnesiGenelBilgiler.Depo = AktifKullanici.Instance.SecilenDepo;

                AktifKullanici.Instance.SecilenDepo = MockData.Depolar.FirstOrDefault(x => x.DepoKodu == _siparisNesnesiGenelBilgiler.Depo.DepoKodu)
                             ?? AktifKullanici.Instance.Firma.Depolar.FirstOrDefault();
            }


            // Any Irsaliyelestirme value other than "E" uses normal pricing; only "E" uses the
            // Irsaliye pricing.
            if (!OzelSiparisAyarlari.Instance.Irsaliyelestirme.Equals("E"))
            {
                await _siparisNesnesiGenelBilgiler.GetFiyat();
            }
            else
            {
                await _siparisNesnesiGenelBilgiler.GetFiyatIrsaliye();
            }

            // These assignments raise the entries' TextChanged handlers, which write the same
            // values back into the header.
            EvrakSeriEntry.Text = _siparisNesnesiGenelBilgiler.EvrakSeri;
            EvrakSiraEntry.Text = _siparisNesnesiGenelBilgiler.EvrakSira;

            AktifKullanici.Instance.SelectedMusteri = _siparisNesnesiGenelBilgiler.CariMusteri;

            AktifKullanici.Instance.SecilenDepo = MockData.Depolar
                .FirstOrDefault(x => x.DepoKodu == _siparisNesnesiGenelBilgiler.Depo.DepoKodu)
                ?? AktifKullanici.Instance.Firma.Depolar.FirstOrDefault();

            AktifKullanici.Instance.SeciliDovizTipi = AktifKullanici.Instance.Firma.DovizListesi
                .FirstOrDefault(x => x.DovizKodu == _siparisNesnesiGenelBilgiler.DovizKodu) ?? AktifKullanici.Instance.Firma.DovizListesi.FirstOrDefault();

            AktifKullanici.Instance.SeciliOdemePlani = AktifKullanici.Instance.Firma.OdemePlanlariListesi
                .FirstOrDefault(x => x.Kod == _siparisNesnesiGenelBilgiler.OdemeBilgileri.OdemeKodu)
                ?? AktifKullanici.Instance.Firma.OdemePlanlariListesi.FirstOrDefault();

            AktifKullanici.Instance.SeciliOzelKod = AktifKullanici.Instance.Firma.OzelKodlarListesi
                .FirstOrDefault(x => x.Kod == _siparisNesnesiGenelBilgiler.OzelKodu)
                ?? AktifKullanici.Instance.Firma.OzelKodlarListesi.FirstOrDefault();

            // _sipariGenelBilgileri eyuklendiginde geliyor
            returnPicker.ItemsSource = new List<string>() { "Sason/Fazla Gelenler","Sason/Bozuk Gelenler","Hatali Gonderim",
                                                                                "Hasarli Gelenler","Termin Problemi","Iade Edilecek Stoklar"};

            // Matches only when the header's code equals one of the six strings set just above.
            returnPicker.SelectedItem = _siparisNesnesiGenelBilgiler.returnReasonCode;

            await Navigation.PushAsync(new QuickEntryPage());
        }
        else
        {
            // Outside invoice mode both branches set the header's depot from the shared selection;
            // only the one with lines also re-resolves the shared depot.
            if (_siparisNesnesiUrunListesi.Count == 0)
            {
                _siparisNesnesiGenelBilgiler.Depo = AktifKullanici.Instance.SecilenDepo;
            }
            else
            {
                _siparisNesnesiGenelBilgiler.Depo = AktifKullanici.Instance.SecilenDepo;

                AktifKullanici.Instance.SecilenDepo = MockData.Depolar.FirstOrDefault(x => x.DepoKodu == _siparisNesnesiGenelBilgiler.Depo.DepoKodu)
                             ?? AktifKullanici.Instance.Firma.Depolar.FirstOrDefault();
            }

            // Siparişe çevrilecek bir irsaliyeyse
            if (!OzelSiparisAyarlari.Instance.Irsaliyelestirme.Equals("E"))
            {
                await _siparisNesnesiGenelBilgiler.GetFiyat();
            }
            else
            {
                await _siparisNesnesiGenelBilgiler.GetFiyatIrsaliye();

                // When Irsaliye pricing runs for a movement other than Irsaliye, normal pricing
                // follows it. The price results of the last call are the ones kept.
                if (!OzelSiparisAyarlari.Instance.SiparistekiHareket.Equals(OzelSiparisAyarlari.SiparistekiHareketIslem.Irsaliye))
                {
                    await _siparisNesnesiGenelBilgiler.GetFiyat();
                }
            }


            EvrakSeriEntry.Text = _siparisNesnesiGenelBilgiler.EvrakSeri;
            EvrakSiraEntry.Text = _siparisNesnesiGenelBilgiler.EvrakSira;

            AktifKullanici.Instance.SelectedMusteri = _siparisNesnesiGenelBilgiler.CariMusteri;

            AktifKullanici.Instance.SecilenDepo = MockData.Depolar
                .FirstOrDefault(x => x.DepoKodu == _siparisNesnesiGenelBilgiler.Depo.DepoKodu)
                ?? AktifKullanici.Instance.Firma.Depolar.FirstOrDefault();

            AktifKullanici.Instance.SeciliDovizTipi = AktifKullanici.Instance.Firma.DovizListesi
                .FirstOrDefault(x => x.DovizKodu == _siparisNesnesiGenelBilgiler.DovizKodu) ?? AktifKullanici.Instance.Firma.DovizListesi.FirstOrDefault();

            AktifKullanici.Instance.SeciliOdemePlani = AktifKullanici.Instance.Firma.OdemePlanlariListesi
                .FirstOrDefault(x => x.Kod == _siparisNesnesiGenelBilgiler.OdemeBilgileri.OdemeKodu)
                ?? AktifKullanici.Instance.Firma.OdemePlanlariListesi.FirstOrDefault();

            AktifKullanici.Instance.SeciliOzelKod = AktifKullanici.Instance.Firma.OzelKodlarListesi
                .FirstOrDefault(x => x.Kod == _siparisNesnesiGenelBilgiler.OzelKodu)
                ?? AktifKullanici.Instance.Firma.OzelKodlarListesi.FirstOrDefault();

            await Navigation.PushAsync(new QuickEntryPage());
        }

    }

    private async void OnSearchDestinationButtonClicked(object sender, EventArgs e)
    {
        HttpHelper httpHelper = new HttpHelper();

        // The customer code is built from the title label's text, e.g. a title "ABC" gives
        // "120.01.ABC".
        string CariMusteriKodu = $"120.01.{UnvanLabel.Text}";

        var endpoint = $"http://203.0.113.8:7067/api/hizmetler/otel_varisyeri?firmano={AktifKullanici.Instance.Firma.FirmaNo}&otelkodu={CariMusteriKodu}";

        HttpResponseMessage response = await httpHelper.GetAsync(endpoint);
    }

    private async void OnYazdirButtonClicked(object sender, EventArgs e)
    {
        // Printing is delegated entirely to YazdirPDF.
        await YazdirPDF.Instance.EvraklariYazdir();
    }

    private async void OnKopyalaButtonClicked(object sender, EventArgs e)
    {
        // Clears the shared document number, then notifies subscribers.
        NumaraTasiyici.Instance.EvrakNumara = "";

        ViewRefreshed?.Invoke();
    }

    // Siparis Ekle butonunun commandına atanan method.
    private async void OnEkleSatirButtonClicked()
    {
        // Both branches follow one pattern. A campaign line (NetUi "1") creates the order line on
        // the server through the promotion endpoint. Otherwise totals are summed from the display
        // list, the last line is added through EkleSatirGetAsync and prices are refreshed. The
        // display list is then rebuilt from the order's lines.
        if (AktifKullanici.Instance.YeniFaturaAcildiMi)
        {
            string serviceResult = "";

            // Girilen Stok Kampanyalı stoktur.
            if (_urunListesi.Any(x => x.NetUi is not null && x.NetUi.Equals("1")))
            {
                // Only the first campaign-flagged row supplies the campaign id. Stock code and
                // quantity come from the detail label and entry, not from that row.
                string kampanyaId = _urunListesi.FirstOrDefault(x => x.NetUi is not null && x.NetUi.Equals("1")).Kampanya.KampanyaId;

                string stokKodu = StokKoduLabel.Text;

                string kampanyaKoduMiktar = MiktarEntry.Text;

                string apiCreateOrderLineUrlCopy =
                $"https://siparis-api.example/api/service/CreateOrderLineWithPromotion?firmanoString={AktifKullanici.Instance.Firma.FirmaNo}&costCode={AktifKullanici.Instance.SelectedMusteri.Kod}&stockCode={stokKodu}&quantity={kampanyaKoduMiktar}&discountType=0&useQuantity=0&promotionType=0&promotionId={kampanyaId}&normalac?k=x";

                HttpHelper httpHelper1 = new HttpHelper();

                HttpResponseMessage response1 = await httpHelper1.GetAsync(apiCreateOrderLineUrlCopy);

                // The reply body is read into serviceResult and goes no further in this method.
                serviceResult = await response1.Content.ReadAsStringAsync();
            }

            // Girilen Stok Kampanyalı stok değildir.
            else
            {
                // Strings that do not parse count as 0, so the blank first row adds nothing. For
                // RowTotalRounded "100" and "50" with InDiscountTotal "10" and "", the subtotal is
                // 150, the discount 10 and the grand total 140. float.TryParse uses the current
                // culture.
                float araToplam = _urunListesi.Sum(x => float.TryParse(x.RowTotalRounded, out float result) ? result : 0.00f);

                float iskontoToplami = _urunListesi.Sum(x => float.TryParse(x.InDiscountTotal, out var result) ? result : 0.00f);

                float genelToplam = araToplam - iskontoToplami;

                _siparisNesnesiGenelBilgiler.AraToplam = araToplam;
                // The undiscounted subtotal is summed as decimal from RowTotal, separately from
                // the float subtotal above.
                _siparisNesnesiGenelBilgiler.IskontosuzAraToplam = _urunListesi.Sum(x => decimal.TryParse(x.RowTotal, out var satirToplami) ? satirToplami : 0m);
                _siparisNesnesiGenelBilgiler.IskontoToplami = iskontoToplami;
                _siparisNesnesiGenelBilgiler.KDVToplami = _urunListesi.Sum(x => float.TryParse(x.VatRoundedTotal, out var result) ? result : 0.00f);
                _siparisNesnesiGenelBilgiler.GenelToplam = genelToplam;

                string stokKodu = _urunListesi.LastOrDefault().StokKodu;

                // NumberFormat kontrol et
                await _siparisNesnesiGenelBilgiler.EkleSatirGetAsync(float.TryParse(_urunListesi.LastOrDefault().Miktar, NumberStyles.Float, CultureInfo.InvariantCulture, out var result) ? result : 0.00f, stokKodu);

                // In invoice mode prices are refreshed only when the movement is not Irsaliye; the
                // order branch below always refreshes them.
                if (!OzelSiparisAyarlari.Instance.SiparistekiHareket.Equals(OzelSiparisAyarlari.SiparistekiHareketIslem.Irsaliye))
                {
                    await _siparisNesnesiGenelBilgiler.GetFiyat();
                }
            }

            // Listeyi sıfırla ve yeniden yükle
            BindingContext = null;
            // Setting the context to null and back forces every binding on the page to re-read its
            // source.
            BindingContext = this;
            // Aynı siparişin şu halini listedeki _siparisSatirLari'na atıyoruz.
            _siparisNesnesiUrunListesi = siparisNesnesi.SiparisSatirlari.ToList();

            // Listeyi güncelle
            _urunListesi = new List<SiparisSatirlari>();

            // Every rebuilt list starts with one row whose fields are all empty strings, followed
            // by copies of the order's lines.
            _urunListesi.Add(new SiparisSatirlari
            { StokKodu = "", StokAdi = "", Miktar = "", BirimKodu = "", Fiyat = "", KdvOrani = "",
                Iskonto1 = "", Iskonto2 = "", Iskonto3 = "", Iskonto4 = "", Aciklama = "", RowTotal = "", RowTotalRounded = "", VatAmount = "", VatAmountRounded = "", InDiscountTotal = "", IskontoToplami = "", Kampanya = new SiparisSatirlariKampanya { KampanyaAdi = "", KampanyaCode = "", KampanyaId = "", MalFazlasiMiktari = "" }, MiktarFarki="",FiyatFarki="",MiktarFiyatFarki=""  });

            // Son eklenen satırı ekliyoruz
            foreach (var urun in _siparisNesnesiUrunListesi)
            {
                // Each line is copied field by field, with a new Kampanya object, so edits to the
                // display rows do not change the order's own line objects. NetUi is not among the
                // copied fields, so rebuilt rows carry its default value.
                _urunListesi.Add(new SiparisSatirlari
                {
                    StokKodu = urun.StokKodu,
                    StokAdi = urun.StokAdi,
                    Miktar = urun.Miktar,
                    BirimKodu = urun.BirimKodu,
                    Fiyat = urun.Fiyat,
                    KdvOrani = urun.KdvOrani,
                    Iskonto1 = urun.Iskonto1,
                    Iskonto2 = urun.Iskonto2,
                    Iskonto3 = urun.Iskonto3,
                    Iskonto4 = urun.Iskonto4,
                    IskontoToplami = urun.IskontoToplami,
                    Aciklama = urun.Aciklama,
                    RowTotal = urun.RowTotal.ToString(),
                    RowTotalRounded = urun.RowTotalRounded.ToString(),
                    VatAmount = urun.VatAmount.ToString(),
                    VatAmountRounded = urun.VatAmountRounded.ToString(),
                    InDiscountTotal = urun.InDiscountTotal.ToString(),
                    Kampanya = new SiparisSatirlariKampanya
                    {
                        KampanyaAdi = urun.Kampanya.KampanyaAdi,
                        KampanyaCode = urun.Kampanya.KampanyaCode,
                        KampanyaId = urun.Kampanya.KampanyaId,
                        MalFazlasiMiktari = urun.Kampanya.MalFazlasiMiktari
                    },
                    MiktarFarki = urun.MiktarFarki,
                    FiyatFarki = urun.FiyatFarki,
                    MiktarFiyatFarki = urun.MiktarFiyatFarki
                });
            }

            // BindingContext'i ata
            BindingContext = _urunListesi;

            // Senkronizasyonun gerçekleşmesini garanti etmek için UI'ı güncelle
            await Task.Delay(50); // Küçük bir gecikme, senkronizasyonun okunma işlemine fırsat verecek
        }
        else
        {
            // Same flow as the invoice branch above; the only difference is that prices are
            // refreshed after every non-campaign add.
            string serviceResult = "";

            // Girilen Stok Kampanyalı stoktur.
            if (_urunListesi.Any(x => x.NetUi is not null && x.NetUi.Equals("1")))
            {
                string kampanyaId = _urunListesi.FirstOrDefault(x => x.NetUi is not null && x.NetUi.Equals("1")).Kampanya.KampanyaId;

                string stokKodu = StokKoduLabel.Text;

                string kampanyaKoduMiktar = MiktarEntry.Text;

                string apiCreateOrderLineUrlCopy =
                $"https://siparis-api.example/api/service/CreateOrderLineWithPromotion?firmanoString={AktifKullanici.Instance.Firma.FirmaNo}&costCode={AktifKullanici.Instance.SelectedMusteri.Kod}&stockCode={stokKodu}&quantity={kampanyaKoduMiktar}&discountType=0&useQuantity=0&promotionType=0&promotionId={kampanyaId}&normalac?k=x";

                HttpHelper httpHelper1 = new HttpHelper();

                HttpResponseMessage response1 = await httpHelper1.GetAsync(apiCreateOrderLineUrlCopy);

                serviceResult = await response1.Content.ReadAsStringAsync();
            }

            // Girilen Stok Kampanyalı stok değildir.
            else
            {
                float araToplam = _urunListesi.Sum(x => float.TryParse(x.RowTotalRounded, out float result) ? result : 0.00f);

                float iskontoToplami = _urunListesi.Sum(x => float.TryParse(x.InDiscountTotal, out var result) ? result : 0.00f);

                float genelToplam = araToplam - iskontoToplami;

                _siparisNesnesiGenelBilgiler.AraToplam = araToplam;
                _siparisNesnesiGenelBilgiler.IskontosuzAraToplam = _urunListesi.Sum(x => decimal.TryParse(x.RowTotal, out var satirToplami) ? satirToplami : 0m);
                _siparisNesnesiGenelBilgiler.IskontoToplami = iskontoToplami;
                _siparisNesnesiGenelBilgiler.KDVToplami = _urunListesi.Sum(x => float.TryParse(x.VatRoundedTotal, out var result) ? result : 0.00f);
                _siparisNesnesiGenelBilgiler.GenelToplam = genelToplam;

                string stokKodu = _urunListesi.LastOrDefault().StokKodu;

                // NumberFormat kontrol et
                await _siparisNesnesiGenelBilgiler.EkleSatirGetAsync(float.TryParse(_urunListesi.LastOrDefault().Miktar, NumberStyles.Float, CultureInfo.InvariantCulture, out var result) ? result : 0.00f, stokKodu);

                // Unlike the invoice branch, this refresh runs for every movement type.
                await _siparisNesnesiGenelBilgiler.GetFiyat();
            }

            // Listeyi sıfırla ve yeniden yükle
            BindingContext = null;
            BindingContext = this;
            // Aynı siparişin şu halini listedeki _siparisSatirLari'na atıyoruz.
            _siparisNesnesiUrunListesi = siparisNesnesi.SiparisSatirlari.ToList();

            // Listeyi güncelle
            _urunListesi = new List<SiparisSatirlari>();

            _urunListesi.Add(new SiparisSatirlari
            {
                StokKodu = "",
                StokAdi = "",
                Miktar = "",
                BirimKodu = "",
                Fiyat = "",
                KdvOrani = "",
                Iskonto1 = "",
                Iskonto2 = "",
                Iskonto3 = "",
                Iskonto4 = "",
                Aciklama = "",
                RowTotal = "",
                RowTotalRounded = "",
                VatAmount = "",
                VatAmountRounded = "",
                InDiscountTotal = "",
                IskontoToplami = "",
                Kampanya = new SiparisSatirlariKampanya { KampanyaAdi = "", KampanyaCode = "", KampanyaId = "", MalFazlasiMiktari = "" },
                MiktarFarki = "",
                FiyatFarki = "",
                MiktarFiyatFarki = ""
            });

            // Son eklenen satırı ekliyoruz
            foreach (var urun in _siparisNesnesiUrunListesi)
            {
                _urunListesi.Add(new SiparisSatirlari
                {
                    StokKodu = urun.StokKodu,
                    StokAdi = urun.StokAdi,
                    Miktar = urun.Miktar,
                    BirimKodu = urun.BirimKodu,
                    Fiyat = urun.Fiyat,
                    KdvOrani = urun.KdvOrani,
                    Iskonto1 = urun.Iskonto1,
                    Iskonto2 = urun.Iskonto2,
                    Iskonto3 = urun.Iskonto3,
                    Iskonto4 = urun.Iskonto4,
                    IskontoToplami = urun.IskontoToplami,
                    Aciklama = urun.Aciklama,
                    RowTotal = urun.RowTotal.ToString(),
                    RowTotalRounded = urun.RowTotalRounded.ToString(),
                    VatAmount = urun.VatAmount.ToString(),
                    VatAmountRounded = urun.VatAmountRounded.ToString(),
                    InDiscountTotal = urun.InDiscountTotal.ToString(),
                    Kampanya = new SiparisSatirlariKampanya
                    {
                        KampanyaAdi = urun.Kampanya.KampanyaAdi,
                        KampanyaCode = urun.Kampanya.KampanyaCode,
                        KampanyaId = urun.Kampanya.KampanyaId,
                        MalFazlasiMiktari = urun.Kampanya.MalFazlasiMiktari
                    },
                    MiktarFarki = urun.MiktarFarki,
                    FiyatFarki = urun.FiyatFarki,
                    MiktarFiyatFarki = urun.MiktarFiyatFarki
                });
            }

            // BindingContext'i ata
            BindingContext = _urunListesi;

            // Senkronizasyonun gerçekleşmesini garanti etmek için UI'ı güncelle
            await Task.Delay(50); // Küçük bir gecikme, senkronizasyonun okunma işlemine fırsat verecek
        }

    }

    private async void OnKaydetButtonClicked(object? sender, EventArgs e)
    {
        try
        {
            // The header is transferred first; an error in that response ends the save before any
            // check runs.
            var response = await Aktar();

            // Save order: transfer the order, run the discount-limit check, show the lower-limit
            // warning and wait for its answer, save the order, then set the document number. Any
            // failure in the first two steps, or a cancel on the warning, stops the save.
            if (response.HasError())
            {
                return;
            }

            bool IsToday = _siparisNesnesiGenelBilgiler.EvrakTarihi.Date == DateTime.Today;

            // Yeni bir Task tanımla
            var iskontoLimitCheckTask = IskontoHelper.CheckIskontoLimitAsync(
                AktifKullanici.Instance.SelectedMusteri.CariBilgileri.FirstOrDefault(x => x.Key == "Cari|16").Value,
                _siparisNesnesiUrunListesi,
                _siparisNesnesiGenelBilgiler.EvrakSeri,
                _siparisNesnesiGenelBilgiler.EvrakSira
            );

            // A null task from the limit helper stops the save without a message.
            if (iskontoLimitCheckTask == null)
                return;


            var response2 = await iskontoLimitCheckTask;

            // A null result means the discount-limit check had nothing to report, and the save
            // continues.
            if (response2 is not null)
            {
                if (response2.HasError()) return;

            }

            // The header's AraToplam is the amount compared with the customer's lower limit.
            AltLimitIsle(_siparisNesnesiGenelBilgiler.AraToplam);

            // Awaits the task AltLimitIsle has just set: either the completed true task or the
            // open dialog. A cancel stops the save here.
            if (!await _altLimitOnayi) return;

            // Siparis olusturuluyor
            var response1 = await _siparisNesnesiGenelBilgiler.SiparisKaydetGetAsync();

            // With numara equal to "O100" and sequence "123", the stored number is "Y 123";
            // otherwise it is series plus sequence, e.g. "A" and "123" give "A123".
            if (numara == "O100")
            {
                NumaraTasiyici.Instance.EvrakNumara = "Y " + _siparisNesnesiGenelBilgiler.EvrakSira;
            }
            else
            {
                NumaraTasiyici.Instance.EvrakNumara = _siparisNesnesiGenelBilgiler.EvrakSeri + _siparisNesnesiGenelBilgiler.EvrakSira;
            }

            // Gerekli Alanlar Doldurulmadığı İçin Uyarıcı Yazılan if bloğu. Bu if e girdiğimiz takdirde çalışan blok.
            if (response1.HasError())
            {
                // Uyarı pop-up'u gösteriliyor burada
                await Navigation.PushPopupAsync(new WarningPanel());

                // Boş alan kontrolü yapıyoruz
                int missingCount = 0;

                // Each check below paints its label red and adds one to missingCount, or paints it
                // black. For example, an empty currency and no payment plan give a count of 2 in
                // the message.
                if (string.IsNullOrEmpty(_siparisNesnesiGenelBilgiler.EvrakTarihi.ToString()))
                {
                    EvrakTarihiLabel.TextColor = MauiColor.FromArgb("#FF0000");
                    missingCount++;
                }
                else
                {
                    EvrakTarihiLabel.TextColor = MauiColor.FromArgb("#000000");
                }

                // The depot check reports through BakiyeLabel.
                if (AktifKullanici.Instance.SecilenDepo == null)
                {
                    BakiyeLabel.TextColor = MauiColor.FromArgb("#FF0000");
                    missingCount++;
                }
                else
                {
                    BakiyeLabel.TextColor = MauiColor.FromArgb("#000000");
                }

                if (string.IsNullOrEmpty(_siparisNesnesiGenelBilgiler.EvrakSeri))
                {
                    EvrakSeriLabel.TextColor = MauiColor.FromArgb("#FF0000");
                    missingCount++;
                }
                else
                {
                    EvrakSeriLabel.TextColor = MauiColor.FromArgb("#000000");
                }

                if (string.IsNullOrEmpty(_siparisNesnesiGenelBilgiler.EvrakSira))
                {
                    EvrakSeriLabel.TextColor = MauiColor.FromArgb("#FF0000");
                    missingCount++;
                }
                else
                {
                    EvrakSeriLabel.TextColor = MauiColor.FromArgb("#000000");
                }

                if (string.IsNullOrEmpty(_siparisNesnesiGenelBilgiler.DovizKodu))
                {
                    DovizTipiLabel.TextColor = MauiColor.FromArgb("#FF0000");
                    missingCount++;
                }
                else
                {
                    DovizTipiLabel.TextColor = MauiColor.FromArgb("#000000");
                }

                if (AktifKullanici.Instance.SeciliOdemePlani == null)
                {
                    OdemeTipiLabel.TextColor = MauiColor.FromArgb("#FF0000");
                    missingCount++;
                }
                else
                {
                    OdemeTipiLabel.TextColor = MauiColor.FromArgb("#000000");
                }

                if (string.IsNullOrEmpty(_siparisNesnesiGenelBilgiler.OdemeBilgileri.OdemeTarihi.ToString()))
                {
                    OdemeTarihiLabel.TextColor = MauiColor.FromArgb("#FF0000");
                    missingCount++;
                }
                else
                {
                    OdemeTarihiLabel.TextColor = MauiColor.FromArgb("#000000");
                }

                if (string.IsNullOrEmpty(_siparisNesnesiGenelBilgiler.OdemeBilgileri.OdemeGunu))
                {
                    OdemeTarihiLabel.TextColor = MauiColor.FromArgb("#FF0000");
                    missingCount++;
                }
                else
                {
                    OdemeTarihiLabel.TextColor = MauiColor.FromArgb("#000000");
                }

                if (AktifKullanici.Instance.SeciliOzelKod == null)
                {
                    OzelKodLabel.TextColor = MauiColor.FromArgb("#FF0000");
                    missingCount++;
                }
                else
                {
                    OzelKodLabel.TextColor = MauiColor.FromArgb("#000000");
                }

                if (string.IsNullOrEmpty(_siparisNesnesiGenelBilgiler.TeslimTarihi.ToString()))
                {
                    TeslimTarihiLabel.TextColor = MauiColor.FromArgb("#FF0000");
                    missingCount++;
                }
                else
                {
                    TeslimTarihiLabel.TextColor = MauiColor.FromArgb("#000000");
                }

                // Toplam Uyarı Mesajı
                if (missingCount > 0)
                {
                    // Uyarı mesajını pop-up'ın içinde gösteriyoruz
                    var warningMessageText = $"Lütfen gerekli alanları doldurunuz. Toplam: {missingCount} adet boş alan var!";
                    // Shown only when at least one field is counted; the warning panel pushed
                    // above appears either way.
                    await Shell.Current.DisplayAlert("Bilgilendirme", $"{warningMessageText}", "Tamam");
                }

                // After a failed save the page keeps its data so the user can fill the fields and
                // try again.
                return;
            }

            await Shell.Current.CurrentPage.DisplayAlert("Bağlantı Hatası", "Sunucu isteğiniz " +
                "reddetmektedir.Lütfen internet bağlantınızı kontrol ediniz.", "Tamam.");

            // Reached only when the save reported no error. The totals report is reset, then the
            // header and page are cleared.
            TotalReport.Instance.ResetBack();

            // This wrapper is async void, so the clear it starts is not awaited before
            // ClearPageAsync runs.
            MainMenuTemizleyenLalaLaaam();

            // _siparisGenelBilgiler ve _siparisSatirLari nesnelerindeki bilgiler temizleniyor
            ClearPageAsync();
        }
        catch (Exception ex)
        {
            // Any exception in the chain, including a failed save call, ends here, and the page
            // keeps its data.
            await Shell.Current.CurrentPage.DisplayAlert("Hata", $"Evrak Oluşturma Başarısız: {ex.Message}", "Tamam");
        }
    }

    // Tahsilat alma methodu
    private async void OnTahsilatAlButtonClicked(object? sender, EventArgs e)
    {
        // Same chain as the save handler. On success it also flags a new collection and opens
        // TahsilatPage before clearing this page.
        try
        {
            // Tum gerekli alanlar doluysa buraya sapacak
            var response = await Aktar();

            if (response.HasError())
            {
                return;
            }

            bool IsToday = _siparisNesnesiGenelBilgiler.EvrakTarihi.Date == DateTime.Today;

            // Yeni bir Task tanımla
            var iskontoLimitCheckTask = IskontoHelper.CheckIskontoLimitAsync(
                AktifKullanici.Instance.SelectedMusteri.CariBilgileri.FirstOrDefault(x => x.Key == "Cari|16").Value,
                _siparisNesnesiUrunListesi,
                _siparisNesnesiGenelBilgiler.EvrakSeri,
                _siparisNesnesiGenelBilgiler.EvrakSira
            );

            if (iskontoLimitCheckTask == null)
                return;


            var response2 = await iskontoLimitCheckTask;

            if (response2 is not null)
            {
                if (response2.HasError()) return;

            }

            AltLimitIsle(_siparisNesnesiGenelBilgiler.AraToplam);

            // As in the save handler, a cancel on the lower-limit dialog stops here.
            if (!await _altLimitOnayi) return;

            // Siparis olusturuluyor
            var response1 = await _siparisNesnesiGenelBilgiler.SiparisKaydetGetAsync();

            if (numara == "O100")
            {
                NumaraTasiyici.Instance.EvrakNumara = "Y " + _siparisNesnesiGenelBilgiler.EvrakSira;
            }
            else
            {
                NumaraTasiyici.Instance.EvrakNumara = _siparisNesnesiGenelBilgiler.EvrakSeri + _siparisNesnesiGenelBilgiler.EvrakSira;
            }

            // Gerekli Alanlar Doldurulmadığı İçin Uyarıcı Yazılan if bloğu. Bu if e girdiğimiz takdirde çalışan blok.
            if (response1.HasError())
            {
                // Uyarı pop-up'u gösteriliyor burada
                await Navigation.PushPopupAsync(new WarningPanel());

                // Boş alan kontrolü yapıyoruz
                int missingCount = 0;

                if (string.IsNullOrEmpty(_siparisNesnesiGenelBilgiler.EvrakTarihi.ToString()))
                {
                    EvrakTarihiLabel.TextColor = MauiColor.FromArgb("#FF0000");
                    missingCount++;
                }
                else
                {
                    EvrakTarihiLabel.TextColor = MauiColor.FromArgb("#000000");
                }

                if (AktifKullanici.Instance.SecilenDepo == null)
                {
                    BakiyeLabel.TextColor = MauiColor.FromArgb("#FF0000");
                    missingCount++;
                }
                else
                {
                    BakiyeLabel.TextColor = MauiColor.FromArgb("#000000");
                }

                if (string.IsNullOrEmpty(_siparisNesnesiGenelBilgiler.EvrakSeri))
                {
                    EvrakSeriLabel.TextColor = MauiColor.FromArgb("#FF0000");
                    missingCount++;
                }
                else
                {
                    EvrakSeriLabel.TextColor = MauiColor.FromArgb("#000000");
                }

                if (string.IsNullOrEmpty(_siparisNesnesiGenelBilgiler.EvrakSira))
                {
                    EvrakSeriLabel.TextColor = MauiColor.FromArgb("#FF0000");
                    missingCount++;
                }
                else
                {
                    EvrakSeriLabel.TextColor = MauiColor.FromArgb("#000000");
                }

                if (string.IsNullOrEmpty(_siparisNesnesiGenelBilgiler.DovizKodu))
                {
                    DovizTipiLabel.TextColor = MauiColor.FromArgb("#FF0000");
                    missingCount++;
                }
                else
                {
                    DovizTipiLabel.TextColor = MauiColor.FromArgb("#000000");
                }

                if (AktifKullanici.Instance.SeciliOdemePlani == null)
                {
                    OdemeTipiLabel.TextColor = MauiColor.FromArgb("#FF0000");
                    missingCount++;
                }
                else
                {
                    OdemeTipiLabel.TextColor = MauiColor.FromArgb("#000000");
                }

                if (string.IsNullOrEmpty(_siparisNesnesiGenelBilgiler.OdemeBilgileri.OdemeTarihi.ToString()))
                {
                    OdemeTarihiLabel.TextColor = MauiColor.FromArgb("#FF0000");
                    missingCount++;
                }
                else
                {
                    OdemeTarihiLabel.TextColor = MauiColor.FromArgb("#000000");
                }

                if (string.IsNullOrEmpty(_siparisNesnesiGenelBilgiler.OdemeBilgileri.OdemeGunu))
                {
                    OdemeTarihiLabel.TextColor = MauiColor.FromArgb("#FF0000");
                    missingCount++;
                }
                else
                {
                    OdemeTarihiLabel.TextColor = MauiColor.FromArgb("#000000");
                }

                if (AktifKullanici.Instance.SeciliOzelKod == null)
                {
                    OzelKodLabel.TextColor = MauiColor.FromArgb("#FF0000");
                    missingCount++;
                }
                else
                {
                    OzelKodLabel.TextColor = MauiColor.FromArgb("#000000");
                }

                if (string.IsNullOrEmpty(_siparisNesnesiGenelBilgiler.TeslimTarihi.ToString()))
                {
                    TeslimTarihiLabel.TextColor = MauiColor.FromArgb("#FF0000");
                    missingCount++;
                }
                else
                {
                    TeslimTarihiLabel.TextColor = MauiColor.FromArgb("#000000");
                }

                // Toplam Uyarı Mesajı
                if (missingCount > 0)
                {
                    // Uyarı mesajını pop-up'ın içinde gösteriyoruz
                    var warningMessageText = $"Lütfen gerekli alanları doldurunuz. Toplam: {missingCount} adet boş alan var!";
                    await Shell.Current.DisplayAlert("Bilgilendirme", $"{warningMessageText}", "Tamam");
                }

                return;
            }

            await Shell.Current.CurrentPage.DisplayAlert("Bağlantı Hatası", "Sunucu isteğiniz " +
                "reddetmektedir.Lütfen internet bağlantınızı kontrol ediniz.", "Tamam.");

            // Set before TahsilatPage is pushed, so that page can see that a new collection was
            // opened.
            AktifKullanici.Instance.YeniTahsilatAcildiMi = true;

            // Yeni verilerin alınmasını bekleyin
            await Shell.Current.CurrentPage.Navigation.PushAsync(new TahsilatPage());
            // The reset and clearing run after the push completes, while TahsilatPage is already
            // on top.
            TotalReport.Instance.ResetBack();

            MainMenuTemizleyenLalaLaaam();

            // _siparisGenelBilgiler ve _siparisSatirLari nesnelerindeki bilgiler temizleniyor
            ClearPageAsync();
        }
        catch (Exception ex)
        {
            await Shell.Current.CurrentPage.DisplayAlert("Hata", $"Evrak Oluşturma Başarısız: {ex.Message}", "Tamam");
        }
    }

    /// <summary>
    /// Runs the same transfer, limit checks and SiparisKaydetGetAsync as the save handler. It does
    /// not await _altLimitOnayi, so the lower-limit dialog is shown but its answer does not stop
    /// the call below.
    /// </summary>
    private async void OnEvrakSilButtonClicked(object? sender, EventArgs e)
    {
        try
        {
            // Tum gerekli alanlar doluysa buraya sapacak
            var response = await Aktar();

            if (response.HasError())
            {
                return;
            }

            bool IsToday = _siparisNesnesiGenelBilgiler.EvrakTarihi.Date == DateTime.Today;

            // Yeni bir Task tanımla
            var iskontoLimitCheckTask = IskontoHelper.CheckIskontoLimitAsync(
                AktifKullanici.Instance.SelectedMusteri.CariBilgileri.FirstOrDefault(x => x.Key == "Cari|16").Value,
                _siparisNesnesiUrunListesi,
                _siparisNesnesiGenelBilgiler.EvrakSeri,
                _siparisNesnesiGenelBilgiler.EvrakSira
            );

            if (iskontoLimitCheckTask == null)
                return;


            var response2 = await iskontoLimitCheckTask;

            if (response2 is not null)
            {
                if (response2.HasError()) return;

            }

            // The dialog may still be open while the call below starts.
            AltLimitIsle(_siparisNesnesiGenelBilgiler.AraToplam);

            // Siparis olusturuluyor
            var response1 = await _siparisNesnesiGenelBilgiler.SiparisKaydetGetAsync();

            if (numara == "O100")
            {
                NumaraTasiyici.Instance.EvrakNumara = "Y " + _siparisNesnesiGenelBilgiler.EvrakSira;
            }
            else
            {
                NumaraTasiyici.Instance.EvrakNumara = _siparisNesnesiGenelBilgiler.EvrakSeri + _siparisNesnesiGenelBilgiler.EvrakSira;
            }

            // Gerekli Alanlar Doldurulmadığı İçin Uyarıcı Yazılan if bloğu. Bu if e girdiğimiz takdirde çalışan blok.
            if (response1.HasError())
            {
                // Uyarı pop-up'u gösteriliyor burada
                await Navigation.PushPopupAsync(new WarningPanel());

                // Boş alan kontrolü yapıyoruz
                int missingCount = 0;

                if (string.IsNullOrEmpty(_siparisNesnesiGenelBilgiler.EvrakTarihi.ToString()))
                {
                    EvrakTarihiLabel.TextColor = MauiColor.FromArgb("#FF0000");
                    missingCount++;
                }
                else
                {
                    EvrakTarihiLabel.TextColor = MauiColor.FromArgb("#000000");
                }

                if (AktifKullanici.Instance.SecilenDepo == null)
                {
                    BakiyeLabel.TextColor = MauiColor.FromArgb("#FF0000");
                    missingCount++;
                }
                else
                {
                    BakiyeLabel.TextColor = MauiColor.FromArgb("#000000");
                }

                if (string.IsNullOrEmpty(_siparisNesnesiGenelBilgiler.EvrakSeri))
                {
                    EvrakSeriLabel.TextColor = MauiColor.FromArgb("#FF0000");
                    missingCount++;
                }
                else
                {
                    EvrakSeriLabel.TextColor = MauiColor.FromArgb("#000000");
                }

                if (string.IsNullOrEmpty(_siparisNesnesiGenelBilgiler.EvrakSira))
                {
                    EvrakSeriLabel.TextColor = MauiColor.FromArgb("#FF0000");
                    missingCount++;
                }
                else
                {
                    EvrakSeriLabel.TextColor = MauiColor.FromArgb("#000000");
                }

                if (string.IsNullOrEmpty(_siparisNesnesiGenelBilgiler.DovizKodu))
                {
                    DovizTipiLabel.TextColor = MauiColor.FromArgb("#FF0000");
                    missingCount++;
                }
                else
                {
                    DovizTipiLabel.TextColor = MauiColor.FromArgb("#000000");
                }

                if (AktifKullanici.Instance.SeciliOdemePlani == null)
                {
                    OdemeTipiLabel.TextColor = MauiColor.FromArgb("#FF0000");
                    missingCount++;
                }
                else
                {
                    OdemeTipiLabel.TextColor = MauiColor.FromArgb("#000000");
                }

                if (string.IsNullOrEmpty(_siparisNesnesiGenelBilgiler.OdemeBilgileri.OdemeTarihi.ToString()))
                {
                    OdemeTarihiLabel.TextColor = MauiColor.FromArgb("#FF0000");
                    missingCount++;
                }
                else
                {
                    OdemeTarihiLabel.TextColor = MauiColor.FromArgb("#000000");
                }

                if (string.IsNullOrEmpty(_siparisNesnesiGenelBilgiler.OdemeBilgileri.OdemeGunu))
                {
                    OdemeTarihiLabel.TextColor = MauiColor.FromArgb("#FF0000");
                    missingCount++;
                }
                else
                {
                    OdemeTarihiLabel.TextColor = MauiColor.FromArgb("#000000");
                }

                if (AktifKullanici.Instance.SeciliOzelKod == null)
                {
                    OzelKodLabel.TextColor = MauiColor.FromArgb("#FF0000");
                    missingCount++;
                }
                else
                {
                    OzelKodLabel.TextColor = MauiColor.FromArgb("#000000");
                }

                if (string.IsNullOrEmpty(_siparisNesnesiGenelBilgiler.TeslimTarihi.ToString()))
                {
                    TeslimTarihiLabel.TextColor = MauiColor.FromArgb("#FF0000");
                    missingCount++;
                }
                else
                {
                    TeslimTarihiLabel.TextColor = MauiColor.FromArgb("#000000");
                }

                // Toplam Uyarı Mesajı
                if (missingCount > 0)
                {
                    // Uyarı mesajını pop-up'ın içinde gösteriyoruz
                    var warningMessageText = $"Lütfen gerekli alanları doldurunuz. Toplam: {missingCount} adet boş alan var!";
                    await Shell.Current.DisplayAlert("Bilgilendirme", $"{warningMessageText}", "Tamam");
                }

                return;
            }

            await Shell.Current.CurrentPage.DisplayAlert("Bağlantı Hatası", "Sunucu isteğiniz " +
                "reddetmektedir.Lütfen internet bağlantınızı kontrol ediniz.", "Tamam.");

            TotalReport.Instance.ResetBack();

            MainMenuTemizleyenLalaLaaam();

            // _siparisGenelBilgiler ve _siparisSatirLari nesnelerindeki bilgiler temizleniyor
            ClearPageAsync();
        }
        catch (Exception ex)
        {
            await Shell.Current.CurrentPage.DisplayAlert("Hata", $"Evrak Oluşturma Başarısız: {ex.Message}", "Tamam");
        }
    }

    /// <summary>
    /// async void wrapper around ClearNesne, so callers continue at once without waiting for it.
    /// </summary>
    private async void MainMenuTemizleyenLalaLaaam()
    {
        // _siparisGenelBilgiler ve _siparisSatirLari nesnelerindeki bilgiler temizleniyor
        await ClearNesne();
    }

    /// <summary>
    /// Stores the entries' series and sequence in the header, refills the return picker, and opens
    /// StokSecPage with the header and this page.
    /// </summary>
    private async void OnStokSecClicked(object? sender, EventArgs e)
    {
        _siparisNesnesiGenelBilgiler.EvrakSeri = EvrakSeriEntry.Text;
        _siparisNesnesiGenelBilgiler.EvrakSira = EvrakSiraEntry.Text;

        // _sipariGenelBilgileri eyuklendiginde geliyor
        returnPicker.ItemsSource = new List<string>() { "Sason/Fazla Gelenler","Sason/Bozuk Gelenler","Hatali Gonderim",
                                                                                "Hasarli Gelenler","Termin Problemi","Iade Edilecek Stoklar"};

        // Selects the saved reason only when its code equals one of the six strings just set.
        returnPicker.SelectedItem = _siparisNesnesiGenelBilgiler.returnReasonCode;

        await Shell.Current.CurrentPage.Navigation.PushAsync(new StokSecPage(_siparisNesnesiGenelBilgiler, this));
    }


    /// <summary>
    /// Switches the detail view to campaign mode, syncs the depot, fetches prices, realigns shared
    /// selections with the header, and opens KampanyaPage with the header and this page.
    /// </summary>
    private async void OnKampanyaSecClicked(object sender, EventArgs e)
    {
        // Later detail taps show "0" as the free-goods quantity while this stays false.
        isStokOrKampanya = false;
        if (_siparisNesnesiUrunListesi.Count == 0)
        {
            _siparisNesnesiGenelBilgiler.Depo = AktifKullanici.Instance.SecilenDepo;
        }
        else
        {
            _siparisNesnesiGenelBilgiler.Depo = AktifKullanici.Instance.SecilenDepo;
            AktifKullanici.Instance.SecilenDepo = MockData.Depolar.FirstOrDefault(x => x.DepoKodu == _siparisNesnesiGenelBilgiler.Depo.DepoKodu) 
                                                 ?? AktifKullanici.Instance.Firma.Depolar.FirstOrDefault();
        }

        // Siparişe çevrilecek bir irsaliyeyse
        if (OzelSiparisAyarlari.Instance.Irsaliyelestirme.Equals("E"))
        {
            await _siparisNesnesiGenelBilgiler.GetFiyatIrsaliye();

            if (!OzelSiparisAyarlari.Instance.SiparistekiHareket.Equals(OzelSiparisAyarlari.SiparistekiHareketIslem.Irsaliye))
            {
                await _siparisNesnesiGenelBilgiler.GetFiyat();
            }

            // With lines present the user is told the depot cannot change, and the picker is reset
            // to the header's depot.
            if (_siparisNesnesiUrunListesi.Count > 0)
            {
                await Shell.Current.CurrentPage.DisplayAlert("Uyarı", "Sipariş Evrakındaki Depo'yu Değiştiremezsiniz", "Tamam");

                _siparisNesnesiGenelBilgiler.Depo = AktifKullanici.Instance.SecilenDepo;

                AktifKullanici.Instance.SecilenDepo = AktifKullanici.Instance.Firma.Depolar
                    .FirstOrDefault(x => x.DepoKodu == _siparisNesnesiGenelBilgiler.Depo.DepoKodu)
                    ?? AktifKullanici.Instance.Firma.Depolar.FirstOrDefault();

                if (AktifKullanici.Instance.SecilenDepo != null)
                {
                    DepoPicker.SelectedItem = AktifKullanici.Instance.SecilenDepo;
                }
                else
                {
                    DepoPicker.SelectedIndex = 0; // Seçili depo null ise varsayılan olarak ilk depoyu seç
                }
            }

            EvrakSeriEntry.Text = _siparisNesnesiGenelBilgiler.EvrakSeri;
            EvrakSiraEntry.Text = _siparisNesnesiGenelBilgiler.EvrakSira;

            AktifKullanici.Instance.SelectedMusteri = _siparisNesnesiGenelBilgiler.CariMusteri;

            AktifKullanici.Instance.SecilenDepo = MockData.Depolar
                .FirstOrDefault(x => x.DepoKodu == _siparisNesnesiGenelBilgiler.Depo.DepoKodu)
                ?? AktifKullanici.Instance.Firma.Depolar.FirstOrDefault();

            AktifKullanici.Instance.SeciliDovizTipi = AktifKullanici.Instance.Firma.DovizListesi
                .FirstOrDefault(x => x.DovizKodu == _siparisNesnesiGenelBilgiler.DovizKodu) ?? AktifKullanici.Instance.Firma.DovizListesi.FirstOrDefault();

            AktifKullanici.Instance.SeciliOdemePlani = AktifKullanici.Instance.Firma.OdemePlanlariListesi
                .FirstOrDefault(x => x.Kod == _siparisNesnesiGenelBilgiler.OdemeBilgileri.OdemeKodu)
                ?? AktifKullanici.Instance.Firma.OdemePlanlariListesi.FirstOrDefault();

            AktifKullanici.Instance.SeciliOzelKod = AktifKullanici.Instance.Firma.OzelKodlarListesi
                .FirstOrDefault(x => x.Kod == _siparisNesnesiGenelBilgiler.OzelKodu)
                ?? AktifKullanici.Instance.Firma.OzelKodlarListesi.FirstOrDefault();

            // _sipariGenelBilgileri eyuklendiginde geliyor
            returnPicker.ItemsSource = new List<string>() { "Sason/Fazla Gelenler","Sason/Bozuk Gelenler","Hatali Gonderim",
                                                                                "Hasarli Gelenler","Termin Problemi","Iade Edilecek Stoklar"};

            returnPicker.SelectedItem = _siparisNesnesiGenelBilgiler.returnReasonCode;

            await Shell.Current.CurrentPage.Navigation.PushAsync(new KampanyaPage(_siparisNesnesiGenelBilgiler, this));
        }
        //Normal çaışma mantığı 
        else
        {
            // In normal mode only the standard price fetch runs before the same checks and
            // navigation.
            await _siparisNesnesiGenelBilgiler.GetFiyat();

            if (_siparisNesnesiUrunListesi.Count > 0)
            {
                await Shell.Current.CurrentPage.DisplayAlert("Uyarı", "Sipariş Evrakındaki Depo'yu Değiştiremezsiniz", "Tamam");

                _siparisNesnesiGenelBilgiler.Depo = AktifKullanici.Instance.SecilenDepo;

                AktifKullanici.Instance.SecilenDepo = AktifKullanici.Instance.Firma.Depolar
                    .FirstOrDefault(x => x.DepoKodu == _siparisNesnesiGenelBilgiler.Depo.DepoKodu)
                    ?? AktifKullanici.Instance.Firma.Depolar.FirstOrDefault();

                if (AktifKullanici.Instance.SecilenDepo != null)
                {
                    DepoPicker.SelectedItem = AktifKullanici.Instance.SecilenDepo;
                }
                else
                {
                    DepoPicker.SelectedIndex = 0; // Seçili depo null ise varsayılan olarak ilk depoyu seç
                }
            }

            EvrakSeriEntry.Text = _siparisNesnesiGenelBilgiler.EvrakSeri;
            EvrakSiraEntry.Text = _siparisNesnesiGenelBilgiler.EvrakSira;

            AktifKullanici.Instance.SelectedMusteri = _siparisNesnesiGenelBilgiler.CariMusteri;

            AktifKullanici.Instance.SecilenDepo = MockData.Depolar
                .FirstOrDefault(x => x.DepoKodu == _siparisNesnesiGenelBilgiler.Depo.DepoKodu)
                ?? AktifKullanici.Instance.Firma.Depolar.FirstOrDefault();

            AktifKullanici.Instance.SeciliDovizTipi = AktifKullanici.Instance.Firma.DovizListesi
                .FirstOrDefault(x => x.DovizKodu == _siparisNesnesiGenelBilgiler.DovizKodu) ?? AktifKullanici.Instance.Firma.DovizListesi.FirstOrDefault();

            AktifKullanici.Instance.SeciliOdemePlani = AktifKullanici.Instance.Firma.OdemePlanlariListesi
                .FirstOrDefault(x => x.Kod == _siparisNesnesiGenelBilgiler.OdemeBilgileri.OdemeKodu)
                ?? AktifKullanici.Instance.Firma.OdemePlanlariListesi.FirstOrDefault();

            AktifKullanici.Instance.SeciliOzelKod = AktifKullanici.Instance.Firma.OzelKodlarListesi
                .FirstOrDefault(x => x.Kod == _siparisNesnesiGenelBilgiler.OzelKodu)
                ?? AktifKullanici.Instance.Firma.OzelKodlarListesi.FirstOrDefault();

            // _sipariGenelBilgileri eyuklendiginde geliyor
            returnPicker.ItemsSource = new List<string>() { "Sason/Fazla Gelenler","Sason/Bozuk Gelenler","Hatali Gonderim",
                                                                                "Hasarli Gelenler","Termin Problemi","Iade Edilecek Stoklar"};

            returnPicker.SelectedItem = _siparisNesnesiGenelBilgiler.returnReasonCode;

            await Shell.Current.CurrentPage.Navigation.PushAsync(new KampanyaPage(_siparisNesnesiGenelBilgiler, this));
        }
    }

    private async void OnResimDetayiGosterClicked(object? sender, TappedEventArgs e)
    {
        // Only taps whose parameter is an order line fill the detail fields; the image is still
        // loaded for whatever stock code the label already holds.
        if (e.Parameter is SiparisSatirlari urun)
        {
            StokKoduLabel.Text = urun.StokKodu;
            StokAdiLabel.Text = urun.StokAdi;
            MiktarEntry.Text = urun.Miktar;
            StokAciklamaLabel.Text = urun.Aciklama;
            FiyatLabel.Text = urun.Fiyat;
            KdvEntry.Text = urun.KdvOrani;
            Iskonto1.Text = urun.Iskonto1;
            Iskonto2.Text = urun.Iskonto2;
            Iskonto3.Text = urun.Iskonto3;
            Iskonto4.Text = urun.Iskonto4;
            BirimKoduPicker.SelectedItem = urun.BirimKodu;
            AciklamaEntry.Text = urun.Aciklama;
            // The line's Kampanya must be non-null here; rebuilt rows always have one.
            MFMiktarEntry.Text = urun.Kampanya.MalFazlasiMiktari;

            if(isStokOrKampanya is false)
            {
                MFMiktarEntry.Text = "0";
            }
        }

        // An empty stock code skips the image request.
        if (!string.IsNullOrEmpty(StokKoduLabel.Text))
        {
            GetStokResmi(StokKoduLabel.Text);
        }
    }

    private async void OnBarkodSearch(object? sender, EventArgs e)
    {
        // Its Closed handler only loads the stock image.
        var hizliEklePopupPage = new BarcodeNotFoundPopupPage(StokAramaBar.Text);

        hizliEklePopupPage.Closed += async (s, result) =>
        {
            if (result is MockStokModel detaylar)
            {
                // albumCoverUrl'yi stokKoduLabel'den almak ,
                //sadece stok detaylarını gösteriyor
                GetStokResmi(detaylar.StokKodu);
            }
        };

        // This popup's result fills the stock detail fields, units and price and then loads the
        // image.
        var barKodSearchPopupPage = new BarcodeSearchPopupPage(StokAramaBar.Text, this);

        barKodSearchPopupPage.Closed += async (s, result) =>
        {
            if (result is MockStokModel detaylar)
            {
                StokKoduLabel.Text = detaylar.StokKodu;
                StokAdiLabel.Text = detaylar.StokAdi;
                StokAciklamaLabel.Text = detaylar.StokAciklama;
                // The binding is set first, and then ItemsSource is assigned a value directly.
                BirimKoduPicker.SetBinding(Picker.ItemsSourceProperty, "StokAnaBirimListesi");
                BirimKoduPicker.ItemsSource = detaylar.StokBirimlerListesi;
                BirimKoduPicker.SelectedItem = detaylar.SeciliStokBirimi;
                FiyatLabel.Text = detaylar.Fiyat;

                // albumCoverUrl'yi stokKoduLabel'den almak ,
                // sadece stok detaylarını gösteriyor
                GetStokResmi(detaylar.StokKodu);

            }
        };

        // With no scanned barcode the method ends, so typing in the search bar alone never opens
        // the popup.
        if (_barcode == null)  // bu if bloğunu silme başka bi çalışma arz ediyor. :) :) :)
        {
            return;
        }

        await Navigation.PushPopupAsync(barKodSearchPopupPage);
    }

    private async void OnBarkodCameraClicked(object? sender, EventArgs e)
    {
        // The camera view reads only Code39 and Code128, one barcode at a time, with rotation
        // enabled.
        var page = new ContentPage
        {
            Title = $"Barkod Okunuyor...",
            Content = new ZXing.Net.Maui.Controls.CameraBarcodeReaderView
            {
                Options = new ZXing.Net.Maui.BarcodeReaderOptions
                {
                    Formats = ZXing.Net.Maui.BarcodeFormat.Code39 | ZXing.Net.Maui.BarcodeFormat.Code128,
                    AutoRotate = true,
                    Multiple = false
                },
                IsDetecting = true,
                BackgroundColor = Colors.Black
            }
        };

        ((ZXing.Net.Maui.Controls.CameraBarcodeReaderView)page.Content).BarcodesDetected += (s, r) =>
        {
            // Both the event args and the results are null-checked; a blank value is ignored and
            // scanning continues.
            var first = r?.Results?.FirstOrDefault();

            if (!string.IsNullOrWhiteSpace(first?.Value))
            {
                // The alert is not awaited, so the value is stored and the camera page closed
                // right away.
                _ = Shell.Current.CurrentPage.DisplayAlert(first.Format.ToString(), $"Okunan Değer: {first.Value}", "Tamam");

                StokAramaBar.Text = first.Value;

                // Recording the value here is what lets OnBarkodSearch open its popup later.
                _barcode = first.Value;

                Navigation.PopAsync();
            }
        };

        await Navigation.PushAsync(page);
    }

    /// <summary>
    /// Clears both the header customer and the shared selection, then blanks the customer labels;
    /// UnvanLabel is left for ClearPageAsync to set.
    /// </summary>
    private void CariMusteriyiNullla()
    {
        // _cariSortedList sıfırlanıyor. Bunu yapmak zorundayız.
        _siparisNesnesiGenelBilgiler.CariMusteri = null;
        AktifKullanici.Instance.SelectedMusteri = null;

        // Cari bilgileri temizleniyor. (Manuel işlm buslunuyorr)
        AdresLabel.Text = "";
        MusteriKoduLabel.Text = "";
        IlIlceLabel.Text = "";
        BakiyeLabel.Text = "";
    }

    #endregion

    #region PageButton Methodları

    /// <summary>
    /// Downloads the stock image as text, converts it from base64 to bytes and shows it. Any
    /// failure, whether HTTP, decoding or conversion, falls back to the placeholder image.
    /// </summary>
    private async void GetStokResmi(string stokKodu)
    {
        try
        {
            HttpHelper httpHelper = new HttpHelper();

            string endpoint = $"https://siparis-api.example/api/stok/stoklu_stok_resim?firmano={AktifKullanici.Instance.Firma.FirmaNo}&STOK={stokKodu}";

            HttpResponseMessage response = await httpHelper.GetAsync(endpoint);

            string imageString = await response.Content.ReadAsStringAsync();

            // Hata burada    çünkü yukarıya başka dosyaları göndermek istemiyorum açıkçası statik sayfalara, 
            var base64String = HttpRequestHelper.Instance.Base64StringToImage(imageString);

            // The stream factory makes a new MemoryStream over the same bytes on each call, so the
            // image can be loaded more than once.
            StokImage.Source = ImageSource.FromStream(
            () => new MemoryStream(base64String));
        }
        catch (Exception)
        {
            //Pagedeki Entry Resmine Sıfırlamaya Yarıyor.
            StokImage.Source = "noproductmavi.png";
        }
    }

    // unvanlabel databindingte olmasına rağmen ona tekrar text değeri atandığı için sonsuz döngü hatası geliyordu.
    // bu işlem ilk başta null geçiyor. ilk başta null geçen labelleri konsinye unvanlabel untextchanged kullanarak
    // pass ediyoruz. 
    // Aktif Kullanıcıdaki seçemeli a göre cari alanındaki bilgilere boş bile olsa sonsuz döngü yok!!!
    private async void OnSearchCaLabelClicked(object sender, EventArgs e)
    {
        // _siparisGenelBilgiler.CariMusteri da cari nesnesi olduğu için ayrıca eklemeye gerek yok.
        var page = new CariAraPage(this);

        // Starts as an empty Cari and is replaced only if the search page returns a customer.
        var selectedMusteri = new Cari();

        // Waits until the search page completes its TaskCompletionSource.
        await page.TaskCompletionSource.Task;

        if (page.SelectedMusteri != null)
        {
            selectedMusteri = page.SelectedMusteri;
        }
    }

    #endregion

}
